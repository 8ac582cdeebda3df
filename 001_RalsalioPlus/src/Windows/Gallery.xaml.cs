/*
 * Hosts the main card gallery window as one shared instance held in Default. ShowDefault builds
 * the view model and registers its Messenger messages for opening cards, starting a trial and
 * checking the subscription. It then shows the window and starts the view model with the selected
 * card. Assigning the DataContext triggers Window_DataContextChanged, which subscribes to search
 * completion and restores the saved layout before the window loads. Closing saves the layout and
 * lets App.ShutdownAgent decide whether the close goes ahead, and the routed command handlers
 * cover log in and out, agent startup, merging Meta and CardEx data, and opening the other
 * windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Ribbon;
using NLog;
using Ralsalio;
using Ralsalio.Controls;
using Ralsalio.Settings;
using Ralsalio.Card;
using Ralsalio.Web;
using MvvmFoundation.Wpf;

namespace Ralsalio.Plus.Windows
{
    /// <summary>
    /// Interaction logic for Gallery.xaml
    /// </summary>
    public partial class Gallery : RibbonWindow
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by the first Gallery constructed and again by ShowDefault. It is cleared in
        /// Window_Closing only when the close is not cancelled, so a non-null value means an open
        /// window that will be reused.
        /// </summary>
        public static Gallery Default = null;

        public Ralsalio.Controls.GalleryViewModel GalleryViewModel { get; private set; }

        public Gallery()
        {
            InitializeComponent();

            if (Default == null)
                Default = this;
        }

        /// <summary>
        /// A GalleryViewModel is kept and its SearchComplete event is subscribed. Settings are
        /// applied only while the window is not yet loaded, which is the case in ShowDefault
        /// because DataContext is set there before Show.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is GalleryViewModel)
            {
                GalleryViewModel = DataContext as GalleryViewModel;
                GalleryViewModel.SearchResults.SearchComplete += SearchResults_SearchComplete;

                if (!IsLoaded)
                    LoadSettings();
            }
        }

        /// <summary>
        /// SaveSettings runs before App.ShutdownAgent, so the layout is stored even if the close is
        /// then cancelled. ShutdownAgent receives the event args, and Default is released only if
        /// e.Cancel is still false afterwards.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();
            App.ShutdownAgent(e);

            if (e.Cancel == false && Default == this)
                Default = null;
        }

        /// <summary>
        /// An existing window is only focused, so Selection reaches Startup only when a new window
        /// is created. Both branches end by activating the window and lifting it out of the
        /// minimized state.
        /// </summary>
        public static void ShowDefault(Ralsalio.Card.Base Selection)
        {
            if (Default != null)
            {
                Default.Focus();
                Default.BringIntoView();
            }
            else
            {
                Properties.Settings s = Properties.Settings.Default;
                // The showcase view model has its own Messenger, so OpenCard and OpenCards are
                // registered on it as well as on the gallery's Messenger. A null list of cards is
                // ignored.
                var sr = new ShowcaseResultsViewModel(6, new Messenger());
                sr.Messenger.Register <string>("OpenCard", (p) => { Card.Open(p); });
                sr.Messenger.Register<IList<string>>("OpenCards", (p) =>
                {
                    if (p == null)
                        return;

                    foreach (string s2 in p)
                        Card.Open(s2);
                });

                // The results start from the "*" query with the default card type and the
                // "Loading" label. The auto-update flag and interval come from saved settings.
                var gvm = new GalleryViewModel(new SearchResultsViewModel("*", GalleryViewModel.DefaultCardType, "Loading", App.Current.Dispatcher), sr, s.Gallery_AutoUpdate, s.Gallery_AutoUpdateInterval, App.Current.Dispatcher, new Messenger());
                gvm.CurrentVersion = About.Current.AssemblyVersion;
                gvm.Messenger.Register<string>("OpenCard", (p) => { Card.Open(p); });
                gvm.Messenger.Register<IList<string>>("OpenCards", (p) =>
                {
                    if (p == null)
                        return;

                    foreach (string s2 in p)
                        Card.Open(s2);
                });
                // StartTrial starts the agent and then logs it in, while CheckSubscription only
                // performs the log-in.
                gvm.Messenger.Register("StartTrial", () =>
                {
                    App.StartAgent(false);
                    App.AgentLogIn(false);
                });
                gvm.Messenger.Register("CheckSubscription", () =>
                {
                    App.AgentLogIn(false);
                });

                // DataContext is set before Show so that Window_DataContextChanged sees IsLoaded
                // as false and applies the saved size and layout.
                Default = new Gallery();
                Default.DataContext = gvm;
                Default.Show();

                gvm.Startup(Selection);
            }

            Default.Activate();
            if (Default.WindowState == WindowState.Minimized)
                Default.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// A stored value of -1 leaves the XAML value in place for width, height, preview column
        /// width and preview image height. The two visibility flags are applied only when a view
        /// model is attached.
        /// </summary>
        private void LoadSettings()
        {
            Properties.Settings s = Properties.Settings.Default;

            if (s.Gallery_Width != -1)
                Width = s.Gallery_Width;
            if (s.Gallery_Height != -1)
                Height = s.Gallery_Height;
            if (s.Gallery_PreviewColumnWidth != -1)
                GalleryControl.PreviewColumnWidth = s.Gallery_PreviewColumnWidth;
            if (GalleryViewModel != null)
                GalleryViewModel.ShowPreview = s.Gallery_PreviewColumnVisible;
            if (GalleryViewModel != null)
                GalleryViewModel.ShowShowcase = s.Gallery_ShowcaseColumnVisible;
            if (s.Gallery_PreviewImageHeight != -1)
                GalleryControl.PreviewImageHeight = s.Gallery_PreviewImageHeight;
            GalleryControl.RibbonIsMinimised = s.Gallery_RibbonIsMinimised;
            WindowState = s.Gallery_WindowState;
        }

        /// <summary>
        /// When no view model is attached, the previously stored visibility flags are kept. Save
        /// persists all values immediately.
        /// </summary>
        private void SaveSettings()
        {
            Properties.Settings s = Properties.Settings.Default;

            s.Gallery_Width = Width;
            s.Gallery_Height = Height;
            s.Gallery_WindowState = WindowState;
            s.Gallery_PreviewColumnWidth = GalleryControl.PreviewColumnWidth;
            if (GalleryViewModel != null)
                s.Gallery_PreviewColumnVisible = GalleryViewModel.ShowPreview;
            if (GalleryViewModel != null)
                s.Gallery_ShowcaseColumnVisible = GalleryViewModel.ShowShowcase;
            s.Gallery_PreviewImageHeight = GalleryControl.PreviewImageHeight;
            s.Gallery_RibbonIsMinimised = GalleryControl.RibbonIsMinimised;

            s.Save();
        }

        /// <summary>
        /// Refreshes by running the search results' UpdateCommand, and does nothing before a view
        /// model is attached.
        /// </summary>
        public void Update(List<string> ShortCodes)
        {
            if (GalleryViewModel == null)
                return;

            GalleryViewModel.SearchResults.UpdateCommand.Execute(null);
        }

        /// <summary>
        /// A successful dialog runs any Action passed as the parameter and clears the shown
        /// exception. It then defers agent start and log-in to a later dispatcher pass, where they
        /// run only if the service reports a login, trial eligibility or an active trial. The
        /// return skips AgentLogOut, which runs only after a failed or cancelled dialog, once the
        /// dialog's message has been posted as an Exception.
        /// </summary>
        private void LogIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var li = new LogIn();
            li.Owner = this;
            if (li.ShowDialog() == true)
            {
                if (e.Parameter is Action)
                    (e.Parameter as Action)();

                GalleryViewModel.ClearExceptionCommand.Execute(null);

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
                GalleryViewModel.Messenger.NotifyColleagues("Exception", new MessageViewModel().Error(li.Message));
            }
            App.AgentLogOut(false);
        }

        private void Signup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NetUtil.NavigateUrl(Env.UrlSignUp);
        }

        /// <summary>
        /// The stored password and subscription are cleared in the shared database before the
        /// service is signed out. Any Action parameter then runs, followed by the agent log-out.
        /// </summary>
        private void LogOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UserSettings.Load(SqlUtil.SharedDatabase);
            UserSettings.ClearPassword();
            UserSettings.ClearSubscription();
            UserSettings.Save(SqlUtil.SharedDatabase);

            Service.SignOut();

            if (e.Parameter is Action)
                (e.Parameter as Action)();

            App.AgentLogOut(false);
        }

        /// <summary>
        /// Maps info bar button captions to commands. Any other string, or a parameter that is not
        /// a string, does nothing.
        /// </summary>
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
        /// A parameter that is not a string opens the directory with null.
        /// </summary>
        private void OpenDirectory_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string s = null;
            if (e.Parameter != null && e.Parameter is string)
                s = (e.Parameter as string);

            Directory.ShowDefault(s);
        }

        private void OpenDownloads_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Downloads.ShowDefault();
        }

        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Search.ShowDefault();
        }

        /// <summary>
        /// After each completed search, the agent is started with true, credentials are rechecked,
        /// and an open Downloads window is refreshed.
        /// </summary>
        private void SearchResults_SearchComplete(object sender, EventArgs e)
        {
            App.StartAgent(true);
            GalleryControl.CheckCredentials();
            if (Downloads.Default != null)
                Downloads.Default.Update();
        }

        /// <summary>
        /// Parameters that are not Meta are ignored, as are calls made before a view model exists.
        /// </summary>
        private void HaveMeta_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (GalleryViewModel == null)
                return;

            if (e.Parameter is Meta)
                GalleryViewModel.SearchResults.MergeMeta(e.Parameter as Meta);
        }

        /// <summary>
        /// Parameters that are not CardEx are ignored, as are calls made before a view model
        /// exists.
        /// </summary>
        private void HaveCardEx_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (GalleryViewModel == null)
                return;

            if (e.Parameter is CardEx)
                GalleryViewModel.SearchResults.MergeCardEx(e.Parameter as CardEx);
        }


        /// <summary>
        /// A null parameter is passed through to Util.Help, and parameters of other types are
        /// ignored.
        /// </summary>
        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null || e.Parameter is string)
                Util.Help((string)e.Parameter);
        }

        /// <summary>
        /// Prompts to start the agent. If it is then running, an empty stored password or a
        /// LoggedIn that is explicitly false triggers the LogIn command, while a null LoggedIn does
        /// not.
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
        /// If the agent executable is missing, an error box is shown and nothing is launched.
        /// Otherwise the agent starts with the "Tasks" argument.
        /// </summary>
        private void OpenTasks_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!System.IO.File.Exists(Env.AgentPath))
            {
                MessageBox.Show(String.Format("Can't find {0} ('{1}'). Is Agent installed?", Product.Agent, Env.AgentPath), Product.PlusR, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Process.Start(Env.AgentPath, "Tasks");
        }
    }
}
