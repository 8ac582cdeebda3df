/*
 * Ribbon window for the directory view; the first instance constructed becomes Default. When a
 * DirectoryViewModel arrives as data context before loading, it restores size, window state and
 * ribbon state from user settings. Closing writes them back, clears Default and calls
 * App.ShutdownAgent. Ribbon commands open Search, Gallery or help, while ShowDefault ignores its
 * argument and opens the business directory URL through NetUtil.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Ralsalio.Card;
using Ralsalio.Controls;
using Ralsalio.Plus.Properties;
using NLog;

namespace Ralsalio.Plus.Windows
{
    public partial class Directory : System.Windows.Controls.Ribbon.RibbonWindow
    {
        public DirectoryViewModel DirectoryViewModel { get; private set; }

        private static Logger Log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Only the first constructed instance claims this; later instances leave it unchanged.
        /// </summary>
        public static Directory Default = null;

        public Directory()
        {
            InitializeComponent();

            if (Default == null)
            {
                Default = this;
            }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is DirectoryViewModel)
            {
                DirectoryViewModel = DataContext as DirectoryViewModel;

                // LoadSettings needs the view model for the ribbon state, so it runs here; once
                // loaded, a new data context doesn't overwrite the shown window's size.
                if (!IsLoaded)
                {
                    LoadSettings();
                }
            }
        }

        public static void ShowDefault(string What)
        {
            NetUtil.NavigateUrl(Env.UrlBusinessDirectory);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();

            // A handler may cancel the close, in which case Default and the agent are left alone,
            // though settings were already saved.
            if (!e.Cancel && Default == this)
            {
                Default = null;
            }

            if (!e.Cancel)
            {
                App.ShutdownAgent(e);
            }
        }

        private void LoadSettings()
        {
            var Settings = global::Ralsalio.Plus.Properties.Settings.Default;

            // -1 marks no saved value, so the XAML size stays.
            if (Settings.Directory_Width != -1)
            {
                Width = Settings.Directory_Width;
            }

            if (Settings.Directory_Height != -1)
            {
                Height = Settings.Directory_Height;
            }

            DirectoryViewModel.RibbonIsMinimised = Settings.Directory_RibbonIsMinimised;
            WindowState = Settings.Directory_WindowState;
        }

        private void SaveSettings()
        {
            // A window that never received a view model writes nothing, leaving stored settings
            // untouched.
            if (DirectoryViewModel == null)
            {
                return;
            }

            var Settings = global::Ralsalio.Plus.Properties.Settings.Default;

            Settings.Directory_Width = Width;
            Settings.Directory_Height = Height;
            Settings.Directory_WindowState = WindowState;
            Settings.Directory_RibbonIsMinimised = DirectoryViewModel.RibbonIsMinimised;
            Settings.Save();
        }

        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Search.ShowDefault();
        }

        private void Home_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Gallery.ShowDefault(e.Parameter as Base);
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only null or string parameters reach help; any other type is ignored.
            if (e.Parameter == null || e.Parameter is string)
            {
                global::Ralsalio.Util.Help((string)e.Parameter);
            }
        }
    }
}
