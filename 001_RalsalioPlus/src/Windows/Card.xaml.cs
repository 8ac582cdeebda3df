/*
 * Shows one card in a ribbon window, keeping at most one open window per card short code as far as
 * Open can find it. Open and OpenFile either bring an existing window forward or create one,
 * assign it a new CardControlViewModel as DataContext and then run its LoadCommand.
 * Window_DataContextChanged picks that view model up, subscribes to its messenger and events, and
 * applies the stored pane layout. While loaded, the window listens to the web service, the user
 * settings and the agent, and refreshes the view model's login, database and agent state. Closing
 * stores the window layout and the card's meta before handing off to App.ShutdownAgent.
 */
using Ralsalio.Card;
using Ralsalio.Controls;
using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Ralsalio.Plus.Windows
{
    /// <summary>
    /// Interaction logic for Card.xaml
    /// </summary>
    public partial class Card : System.Windows.Controls.Ribbon.RibbonWindow
    {
        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set only in Window_DataContextChanged, so it is null until a CardControlViewModel
        /// becomes the DataContext; most handlers return early in that case.
        /// </summary>
        public CardControlViewModel CardControlViewModel { get; set; }

        public Card()
        {
            InitializeComponent();

            // Size and state are restored here, in the constructor, so they take effect before the
            // window is first shown.
            LoadSettings();
        }

        /// <summary>
        /// Scans every open application window for a Card whose loaded card has this short code
        /// (exact, case-sensitive string equality); the first match is reused, and a new window is
        /// created only when none matches.
        /// </summary>
        public static void Open(string ShortCode)
        {
            Card Card = null;

            foreach (Window Window in Application.Current.Windows)
            {
                if (Window is Card)
                {
                    Card card = Window as Card;
                    // A window whose view model or card is not set yet cannot match, so it is
                    // passed over.
                    if (card.CardControlViewModel != null && card.CardControlViewModel.Card != null)
                    {
                        Base Base = card.CardControlViewModel.Card;
                        if (Base != null && Base.ShortCode == ShortCode)
                        {
                            Card = Window as Card;
                            break;
                        }
                    }
                }
            }

            if (Card == null)
            {
                Card = new Card();

                // Each window gets its own Messenger, so the OpenCard and LoginRequired
                // registrations made for it belong to that window alone.
                CardControlViewModel ViewModel = new CardControlViewModel(new Messenger());
                Card.DataContext = ViewModel;
                Card.Show();
                Card.Activate();

                // Loading starts only after the window has been shown and activated, with the
                // short code as the command parameter.
                ViewModel.LoadCommand.Execute(ShortCode);
            }
            else
            {
                Card.Show();
                Card.Activate();

                // Show and Activate leave a minimized window minimized, so the state is set back
                // to Normal to make it visible.
                if (Card.WindowState == WindowState.Minimized)
                    Card.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Reads only the first card in the file, and does nothing if there is none or its short
        /// code is null or empty.
        /// </summary>
        public static void OpenFile(string Path)
        {
            Base Base = CardUtil.FirstCardFromFile(Path);
            if (Base != null && !String.IsNullOrEmpty(Base.ShortCode))
                Open(Base.ShortCode);
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other kind of DataContext is ignored and leaves the previous view model in
            // place.
            if (DataContext is CardControlViewModel)
            {
                CardControlViewModel = DataContext as CardControlViewModel;

                if (CardControlViewModel.Messenger != null)
                {
                    // An OpenCard message goes through the static Open, so it either focuses the
                    // matching card window or opens a new one.
                    CardControlViewModel.Messenger.Register<string>("OpenCard", p => Card.Open(p));

                    // After a successful login, the grab is retried through GrabCardCommand; a
                    // cancelled or failed login leaves it alone.
                    CardControlViewModel.Messenger.Register<string>("LoginRequired", p =>
                    {
                        if (Login())
                            CardControlViewModel.GrabCardCommand.Execute(null);
                    });
                }

                CardControlViewModel.HaveCardExEvent += (model_s, model_e) => App.HaveCardEx(model_e.CardEx);
                CardControlViewModel.HomeEvent += (model_s, model_e) => Gallery.ShowDefault(model_e.Card);
                CardControlViewModel.LoginEvent += Window_Login;
                CardControlViewModel.LogOutEvent += Window_Logout;
                CardControlViewModel.CheckAgentEvent += Window_CheckAgent;

                // Pane sizes and the ribbon state are kept on the view model, so they can only be
                // applied once it is known.
                LoadCardControlSettings();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // These sources outlive the window, so the handlers are added on Loaded and removed on
            // Unloaded. Removing through a new delegate works because delegates compare equal on
            // target and method.
            Ralsalio.Web.Service.PropertyChanged += new PropertyChangedEventHandler(Service_PropertyChanged);
            Ralsalio.Settings.UserSettings.PropertyChanged += new PropertyChangedEventHandler(UserSettings_PropertyChanged);
            if (AppUtil.Agent != null)
                AppUtil.Agent.PropertyChanged += new PropertyChangedEventHandler(AgentApp_PropertyChanged);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Ralsalio.Web.Service.PropertyChanged -= new PropertyChangedEventHandler(Service_PropertyChanged);
            Ralsalio.Settings.UserSettings.PropertyChanged -= new PropertyChangedEventHandler(UserSettings_PropertyChanged);
            if (AppUtil.Agent != null)
                AppUtil.Agent.PropertyChanged -= new PropertyChangedEventHandler(AgentApp_PropertyChanged);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Layout is saved first, then the card's meta goes to the shared database, and last
            // the closing arguments are passed to App.ShutdownAgent.
            SaveSettings();

            if (CardControlViewModel != null && CardControlViewModel.Card != null)
                CardControlViewModel.Card.SaveMeta(SqlUtil.SharedDatabase);

            App.ShutdownAgent(e);
        }

        private void Service_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CardControlViewModel == null) return;

            if (e.PropertyName == "LoggedIn")
                CardControlViewModel.CheckCredentials();

            if (e.PropertyName == "DatabaseKey")
                CardControlViewModel.IsDatabaseReady = SqlUtil.SharedDatabase.Encrypted && Web.Service.DatabaseKeySet;
        }

        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CardControlViewModel == null) return;

            if (e.PropertyName == "CredentialsSet")
                CardControlViewModel.CheckCredentials();
        }

        private void AgentApp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CardControlViewModel == null) return;

            // Any agent property change, whatever its name, triggers a full agent check.
            CardControlViewModel.CheckAgent();
        }

        private void LoadSettings()
        {
            Ralsalio.Plus.Properties.Settings Settings = Ralsalio.Plus.Properties.Settings.Default;

            // A stored -1 means no size was saved, so the size the window already has is kept.
            if (Settings.Card_Width != -1) Width = Settings.Card_Width;
            if (Settings.Card_Height != -1) Height = Settings.Card_Height;

            WindowState = Settings.Card_WindowState;
        }

        private void LoadCardControlSettings()
        {
            Ralsalio.Plus.Properties.Settings Settings = Ralsalio.Plus.Properties.Settings.Default;

            if (CardControlViewModel != null)
            {
                // -1 again means nothing was stored; stored values come back as fixed pixel
                // GridLengths.
                if (Settings.Card_PictureStripHeight != -1) CardControlViewModel.PictureStripHeightSetting = new GridLength(Settings.Card_PictureStripHeight);
                if (Settings.Card_DetailsPaneWidth != -1) CardControlViewModel.DetailsPaneWidthSetting = new GridLength(Settings.Card_DetailsPaneWidth);

                CardControlViewModel.IsRibbonMinimised = Settings.Card_RibbonIsMinimised;
            }
        }

        private void SaveSettings()
        {
            Ralsalio.Plus.Properties.Settings Settings = Ralsalio.Plus.Properties.Settings.Default;

            // Pane sizes are written only when a view model exists; window size and state are
            // always written.
            if (CardControlViewModel != null)
            {
                Settings.Card_PictureStripHeight = CardControlViewModel.PictureStripHeightSetting.Value;
                Settings.Card_DetailsPaneWidth = CardControlViewModel.DetailsPaneWidthSetting.Value;
                Settings.Card_RibbonIsMinimised = CardControlViewModel.IsRibbonMinimised;
            }

            Settings.Card_Width = Width;
            Settings.Card_Height = Height;
            Settings.Card_WindowState = WindowState;

            Settings.Save();
        }

        /// <summary>
        /// Shows the modal LogIn dialog owned by this window and passes its result, its message and
        /// the PostTry action to the view model. Returns true only when the dialog result is true;
        /// a null result counts as false.
        /// </summary>
        private bool Login()
        {
            if (CardControlViewModel == null)
                return false;

            LogIn LogIn = new LogIn();
            LogIn.Owner = this;

            // PostTry is not run here. It is handed to the view model's LogIn, which decides
            // whether to invoke it.
            Action PostTry = () =>
            {
                var loggedIn = Web.Service.LoggedIn;
                // The agent is started and logged in when the service reports LoggedIn true, or
                // when a trial is either available or active; for example, an eligible user who is
                // not logged in still gets the agent.
                if ((loggedIn.GetValueOrDefault() && loggedIn != null) || Web.Service.EligibleForTrial || Web.Service.PlusTrial)
                {
                    App.StartAgent(false);
                    App.AgentLogIn(LogIn.UsernameChanged);
                }
            };

            bool? loginResult = LogIn.ShowDialog();
            CardControlViewModel.LogIn(PostTry, loginResult, LogIn.Message);

            return loginResult.HasValue && loginResult.GetValueOrDefault();
        }

        private void Logout()
        {
            if (CardControlViewModel == null)
                return;

            CardControlViewModel.LogOut(null);
        }

        /// <summary>
        /// Offers to start the agent through a StartAgent prompt. If the agent then runs,
        /// credentials are rechecked and the login dialog is shown when the user is still not
        /// logged in.
        /// </summary>
        private void CheckAgent()
        {
            if (CardControlViewModel == null)
                return;

            AppUtil.Agent.StartWithPrompt<StartAgent>();

            if (AppUtil.Agent.IsRunning)
            {
                CardControlViewModel.CheckCredentials();

                if (!CardControlViewModel.IsLoggedIn)
                    Login();
            }
        }

        private void Window_Login(object sender, EventArgs e)
        {
            Login();
        }

        private void Window_Logout(object sender, EventArgs e)
        {
            Logout();
        }

        private void Window_CheckAgent(object sender, EventArgs e)
        {
            CheckAgent();
        }

        private void SignUp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (CardControlViewModel == null)
                return;

            CardControlViewModel.SignUp();
        }

        private void LogOut_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (CardControlViewModel == null)
                return;

            CardControlViewModel.LogOut(null);
        }

        private void InfoBarAction_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Only the exact strings "Log In" and "Start Agent" do anything; other parameters and
            // non-string parameters are ignored.
            if (e.Parameter is string)
            {
                switch ((string)e.Parameter)
                {
                    case "Log In":
                        Login();
                        break;

                    case "Start Agent":
                        CheckAgent();
                        break;
                }
            }
        }

        private void OpenCard_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is string)
                Open(e.Parameter as string);
        }

        private void HaveMeta_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            App.HaveMeta(e.Parameter as Meta);
        }

        private void Search_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Search.ShowDefault();
        }

        private void Print_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // With no view model, CanExecute keeps its default of false.
            if (CardControlViewModel == null)
                return;

            // Printing needs a loaded card that is not a preview.
            e.CanExecute = CardControlViewModel.Card != null && !CardControlViewModel.Card.Audit.IsPreview;
        }

        private void Print_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog Dialog = new System.Windows.Controls.PrintDialog();

            if (Dialog.ShowDialog() == true)
            {
                System.Printing.PrintCapabilities Capabilities = Dialog.PrintQueue.GetPrintCapabilities(Dialog.PrintTicket);

                System.Windows.Controls.Image Image = new System.Windows.Controls.Image();
                double Squeeze = 0;

                // A window narrower than it is tall prints upright at 90% of the imageable width,
                // e.g. 700 gives 630. Otherwise the image width is 85% of the imageable height,
                // e.g. 1000 gives 850, and rotating by -90 lays that width along the page's
                // height.
                if (ActualWidth < ActualHeight)
                {
                    Squeeze = Capabilities.PageImageableArea.ExtentWidth - (Capabilities.PageImageableArea.ExtentWidth * 0.1);
                    Image.Width = Squeeze;
                }
                else
                {
                    Squeeze = Capabilities.PageImageableArea.ExtentHeight - (Capabilities.PageImageableArea.ExtentHeight * 0.15);
                    Image.Width = Squeeze;
                    Image.LayoutTransform = new System.Windows.Media.RotateTransform(-90);
                }

                Image.Stretch = System.Windows.Media.Stretch.Uniform;
                // The whole window is captured at its current actual size; the encoder's single
                // frame is used directly as the image source.
                Image.Source = ConvertVisualToImage(this, ActualWidth, ActualHeight).Frames[0];

                Size Size = new Size(Capabilities.PageImageableArea.ExtentWidth, Capabilities.PageImageableArea.ExtentHeight);
                // The Image is not part of any visual tree, so it only gets a layout, and prints
                // with content, once it is measured and arranged here against the imageable page
                // size.
                Image.Measure(Size);
                Image.Arrange(new Rect(new Point(0, 0), Size));

                Dialog.PrintVisual(Image, Title);
            }
        }

        /// <summary>
        /// Renders the visual at 96 DPI, so one bitmap pixel matches one device-independent unit.
        /// Width and height are rounded by Convert.ToInt32, which rounds halves to even. The
        /// encoder is returned unsaved, holding one PNG frame.
        /// </summary>
        public PngBitmapEncoder ConvertVisualToImage(System.Windows.Media.Visual visual, double width, double height)
        {
            // Prepare a destination bitmap to receive the pixels
            RenderTargetBitmap bitmap = new RenderTargetBitmap(Convert.ToInt32(width), Convert.ToInt32(height), 96, 96, System.Windows.Media.PixelFormats.Pbgra32);

            // Get the pixels from the visual
            bitmap.Render(visual);

            // Build an encoder using the destination bitmap as input
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            return encoder;
        }

        private void TaskPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each left click on the task panel flips ShowTask, so a second click restores the
            // earlier state.
            CardControlViewModel.ShowTask = !(CardControlViewModel.ShowTask);
        }
    }
}
