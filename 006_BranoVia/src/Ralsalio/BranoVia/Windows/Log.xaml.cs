using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace Ralsalio.BranoVia.Windows
{
    /// <summary>
    /// Interaction logic for Log.xaml
    /// </summary>
    public partial class Log : Window
    {
        private static NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public static Log Default { get; set; }
        private double? SavedFooterHeight = null;

        public Log()
        {
            InitializeComponent();

            // Set the style, otherwise this window defaults to the Ribbon style.
            this.Style = (Style)this.FindResource(typeof(Window));

            // Potentially singleton
            Default = this;

            Simple.Visibility = Visibility.Collapsed;
            LogLevel.Visibility = Visibility.Collapsed;

            LogLevel.SelectedIndex = 2;
            LogFor.SelectedItem = ForUser;
            Simple.IsChecked = false;

            // Saved choices override the defaults set just above; Lockdown then runs after them so
            // the visibility rules still apply.
            LoadSettings();

            // Lockdown the options until we can test any more combinations of options
            Lockdown();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SavedFooterHeight = Footer.Height.Value;
        }
        
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SaveSettings();

            // Only set this window as null if it is actually the one the user is closing
            if (Default == this && e.Cancel == false)
            {
                Default = null;
            }
        }

        public static void ShowDefault()
        {
            // Reuses the open window instead of creating a second one; Activate runs in both
            // cases.
            if (Default != null)
            {
                Default.Focus();
                Default.BringIntoView();
            }
            else
            {
                Default = new Log();
                Default.Show();
            }
            Default.Activate();
        }

        private void LoadSettings()
        {
            var settings = global::Ralsalio.BranoVia.Properties.Settings.Default;

            // A stored -1 means no saved value, so the XAML default of 800 by 500 is kept.
            if (settings.Log_Width != -1)
            { this.Width = settings.Log_Width; }

            if (settings.Log_Height != -1)
            { this.Height = settings.Log_Height; }

            // Window state is applied unconditionally from the settings.
            this.WindowState = settings.Log_WindowState;

            if (settings.Log_ForIndex != -1)
            { LogFor.SelectedIndex = settings.Log_ForIndex; }

            if (settings.Log_LevelIndex != -1)
            { LogLevel.SelectedIndex = settings.Log_LevelIndex; }
        }

        private void SaveSettings()
        {
            var settings = global::Ralsalio.BranoVia.Properties.Settings.Default;

            settings.Log_Width = this.Width;
            settings.Log_Height = this.Height;

            settings.Log_WindowState = this.WindowState;

            settings.Log_ForIndex = LogFor.SelectedIndex;
            settings.Log_LevelIndex = LogLevel.SelectedIndex;

            settings.Save();
        }

        public void Lockdown()
        {
            // Initial version will support Agent, Plus and Outlook logs only.
            ForQuartz.Visibility = Visibility.Collapsed;
            ForShell.Visibility = Visibility.Collapsed;
            if (Env.OutlookAddinInstalled == true)
            { ForOutlook.Visibility = Visibility.Visible; }
            else
            { ForOutlook.Visibility = Visibility.Collapsed; }
        }

        private void SimpleOrAdvanced()
        {
            // Only an explicit true counts as simple; a null (indeterminate) check state falls
            // through to the advanced branch and restores the footer.
            if (Simple.IsChecked == true && Simple.IsChecked != null)
            {
                LogFor.SelectedItem = ForUser;
                // Collapsing the footer row to zero hides the log selector, so the selection is
                // first forced back to user actions.
                Footer.Height = new GridLength(0);
            }
            else
            {
                // SavedFooterHeight is only set in Window_Loaded, so this must not run before the
                // window has loaded or Value throws on null.
                Footer.Height = new GridLength(SavedFooterHeight.Value);
            }
            LogViewer.Advanced = (Simple.IsChecked == false && Simple.IsChecked != null) ? true : false;
        }

        private void SetLogViewer()
        {
            string app = "";
            string loggerPrefix = "";
            string userActionPrefix = "";
            // The user prefix is set on its own, so user actions keep an empty application path
            // and logger prefix.
            if (LogFor.SelectedValue == ForUser) { userActionPrefix = "User."; }
            if (LogFor.SelectedValue == ForAgent) { app = Env.RalsalioAgentPath; loggerPrefix = "Ralsalio.BranoVia."; }
            else if (LogFor.SelectedValue == ForPlus) { app = Env.RalsalioPlusPath; loggerPrefix = "Ralsalio.Plus."; }
            else if (LogFor.SelectedValue == ForOutlook) { app = Env.OutlookPath; loggerPrefix = "Ralsalio.Outlook."; }
            else if (LogFor.SelectedValue == ForQuartz) { app = Env.QuartzPath; loggerPrefix = ""; }
            else if (LogFor.SelectedValue == ForShell) { app = Env.RalsalioShellPath; loggerPrefix = "Ralsalio.Shell."; }

            // LogLevel may still be null when LogFor raises SelectionChanged during
            // InitializeComponent, since LogFor is declared first in the markup.
            if (LogLevel != null) // We would use a Loaded event handler, but it gets loaded AFTER LogFor Selection changed events sometimes.
            {
                if (LogFor.SelectedValue == ForUser)
                {
                    // User actions always use index 2, which is the Info item in the list,
                    // regardless of the saved level.
                    LogLevel.SelectedIndex = 2; 
                    LogLevel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LogLevel.Visibility = Visibility.Visible;

                }
                // Tags hold the LogViewer level (ERROR 1 ... DEBUG 4, TRACE above), e.g. "Info" at
                // index 2 has Tag 3: errors, warnings and info. Parsing fails if the item has no tag.
                LogViewer.LogLevel = int.Parse((LogLevel.SelectedValue as ComboBoxItem).Tag.ToString()); // Just force this to set as the listboxitem tags do not seem to set the property.
            }

            if (Simple != null)
            { LogViewer.Advanced = (Simple.IsChecked == false && Simple.IsChecked != null) ? true : false; }

            LogViewer.Application = app;
            LogViewer.LoggerPrefix = loggerPrefix;
            LogViewer.UserActionPrefix = userActionPrefix;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only on a change to visible, so hiding the window does not trigger a reload.
            if (e.OldValue != e.NewValue && ((bool)e.NewValue == true)) // If it has just become visible.
            {
                SetLogViewer();
                LogViewer.Update();
            }
        }

        private void LogFor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetLogViewer();
        }

        private void LogLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // During initialization SelectedValue can be a string rather than a ComboBoxItem, so
            // those calls are ignored.
            if (LogLevel.SelectedValue is ComboBoxItem) // They also activate during window initializing (which returns the selected value as a string)
            {
                var selectedItem = LogLevel.SelectedValue as ComboBoxItem;
                if (selectedItem.Tag != null)
                {
                    LogViewer.LogLevel = int.Parse(selectedItem.Tag.ToString());
                }
            }
        }

        private void Simple_Click(object sender, RoutedEventArgs e)
        {
            SimpleOrAdvanced();
            // Lockdown runs again after every toggle to keep the hidden log sources hidden.
            Lockdown();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the button and pumping pending events lets the disabled state paint
                // before the update blocks the UI thread; finally re-enables it even if the update
                // throws.
                this.Refresh.IsEnabled = false;
                WpfUtil.DoEvents();
                LogViewer.Update();
            }
            finally
            {
                this.Refresh.IsEnabled = true;
            }
        }
    }
}
