/*
 * Hosts the search window as a shared instance in Default, following the same pattern as the
 * gallery window. ShowDefault creates the window and gives it a SearchViewModel with no query,
 * then registers OpenCard and OpenCards on its Messenger before showing it. The DataContext
 * assignment restores the saved layout, and closing stores the layout and releases Default. The
 * command handlers cover log in, agent startup, merging metadata, help, and navigation to the
 * directory, the business directory page and the gallery.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Ribbon;
using Ralsalio.Controls;
using Ralsalio.Card;
using Ralsalio.Settings;
using Ralsalio.Web;
using MvvmFoundation.Wpf;

namespace Ralsalio.Plus.Windows
{
    /// <summary>
    /// Interaction logic for Search.xaml
    /// </summary>
    public partial class Search : RibbonWindow
    {
        /// <summary>
        /// Assigned only in ShowDefault, unlike the gallery's, whose constructor also sets it. It
        /// is cleared on close, so each call either reuses the open window or builds a new one.
        /// </summary>
        public static Search Default = null;

        public Ralsalio.Controls.SearchViewModel SearchViewModel { get; private set; }

        public Search()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Default is assigned before the DataContext, and the DataContext is set before Show, so
        /// LoadSettings runs while IsLoaded is still false.
        /// </summary>
        public static void ShowDefault()
        {
            if (Default != null)
            {
                Default.Focus();
                Default.BringIntoView();
            }
            else
            {
                Default = new Search();

                // The results start with a null query, and QueryString is set to null again after
                // construction, so the window opens with no query.
                var srv = new SearchResultsViewModel((string)null, SearchViewModel.DefaultCardType, "Searching", App.Current.Dispatcher);
                srv.QueryString = null;
                var svm = new SearchViewModel(srv, new Messenger());
                Default.DataContext = svm;
                svm.Messenger.Register<string>("OpenCard", (p) => { Card.Open(p); });
                // A null list of card codes is ignored; otherwise each code in the list is opened
                // in turn.
                svm.Messenger.Register<IList<string>>("OpenCards", (p) =>
                {
                    if (p == null)
                        return;

                    foreach (string s in p)
                        Card.Open(s);
                });

                Default.Show();
            }
            Default.Activate();
            if (Default.WindowState == WindowState.Minimized)
                Default.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Keeps the SearchViewModel and applies the saved layout only while the window is not yet
        /// loaded. DataContext values of other types are ignored.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is SearchViewModel)
            {
                SearchViewModel = DataContext as SearchViewModel;

                if (!IsLoaded)
                    LoadSettings();
            }
        }

        /// <summary>
        /// Unlike the gallery, this handler never cancels the close and requests no agent shutdown.
        /// Default is cleared only if it still points at this window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();
            if (Default == this)
                Default = null;
        }

        /// <summary>
        /// -1 keeps the XAML value for width, height, preview column width and preview image
        /// height. Preview visibility is applied only when a view model is attached, and this
        /// window has no showcase setting.
        /// </summary>
        private void LoadSettings()
        {
            Properties.Settings s = Properties.Settings.Default;

            if (s.Search_Width != -1)
                Width = s.Search_Width;
            if (s.Search_Height != -1)
                Height = s.Search_Height;
            if (s.Search_PreviewColumnWidth != -1)
                SearchControl.PreviewColumnWidth = s.Search_PreviewColumnWidth;
            if (SearchViewModel != null)
                SearchViewModel.ShowPreview = s.Search_PreviewColumnVisible;
            if (s.Search_PreviewImageHeight != -1)
                SearchControl.PreviewImageHeight = s.Search_PreviewImageHeight;
            SearchControl.RibbonIsMinimised = s.Search_RibbonIsMinimised;
            WindowState = s.Search_WindowState;
        }

        /// <summary>
        /// When no view model is attached, the stored preview visibility is left unchanged. Save
        /// persists all values at once.
        /// </summary>
        private void SaveSettings()
        {
            Properties.Settings s = Properties.Settings.Default;

            s.Search_Width = Width;
            s.Search_Height = Height;
            s.Search_WindowState = WindowState;
            s.Search_PreviewColumnWidth = SearchControl.PreviewColumnWidth;
            if (SearchViewModel != null)
                s.Search_PreviewColumnVisible = SearchViewModel.ShowPreview;
            s.Search_PreviewImageHeight = SearchControl.PreviewImageHeight;
            s.Search_RibbonIsMinimised = SearchControl.RibbonIsMinimised;

            s.Save();
        }

        /// <summary>
        /// Reruns the current search through UpdateCommand, and does nothing before a view model
        /// exists.
        /// </summary>
        public void Update(List<string> ShortCodes)
        {
            if (SearchViewModel == null)
                return;

            SearchViewModel.SearchResults.UpdateCommand.Execute(null);
        }

        /// <summary>
        /// Follows the gallery's log-in flow, but reports through the control's InfoBar. Success
        /// clears it and defers agent start and log-in, while failure shows the dialog message and
        /// logs the agent out.
        /// </summary>
        private void LogIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var li = new LogIn();
            li.Owner = this;
            if (li.ShowDialog() == true)
            {
                if (e.Parameter is Action)
                    (e.Parameter as Action)();

                SearchControl.InfoBar.Clear();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Service.LoggedIn == true || Service.EligibleForTrial || Service.PlusTrial)
                    {
                        App.StartAgent(false);
                        App.AgentLogIn(li.UsernameChanged);
                    }
                }));
                return;
            }
            else
            {
                SearchControl.InfoBar.Error(li.Message);
            }
            App.AgentLogOut(false);
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NetUtil.NavigateUrl(Env.UrlBusinessDirectory);
        }

        private void HaveMeta_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SearchViewModel == null)
                return;

            if (e.Parameter is Meta)
                SearchViewModel.SearchResults.MergeMeta(e.Parameter as Meta);
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null || e.Parameter is string)
                Util.Help((string)e.Parameter);
        }

        /// <summary>
        /// Always opens the directory without a selection and ignores the command parameter.
        /// </summary>
        private void OpenDirectory_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Directory.ShowDefault(null);
        }

        private void InfoBarAction_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is string)
            {
                switch ((string)e.Parameter)
                {
                    case "Log In":
                        Ralsalio.Controls.Commands.LogIn.Execute(null, this);
                        break;
                    case "Start Agent":
                        Ralsalio.Controls.Commands.AgentCheck.Execute(null, this);
                        break;
                }
            }
        }

        /// <summary>
        /// Log-in is offered only if the agent is running after the prompt. A null LoggedIn does
        /// not trigger it.
        /// </summary>
        private void AgentCheck_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppUtil.Agent.StartWithPrompt<StartAgent>();

            if (AppUtil.Agent.IsRunning)
            {
                if (UserSettings.EmptyPassword || (Service.LoggedIn.HasValue && Service.LoggedIn.Value == false))
                    Ralsalio.Controls.Commands.LogIn.Execute(null, this);
            }
        }

        /// <summary>
        /// A parameter that is not a Base becomes null. An already open gallery is only brought
        /// forward and does not use the selection.
        /// </summary>
        private void Home_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Gallery.ShowDefault(e.Parameter as Base);
        }
    }
}
