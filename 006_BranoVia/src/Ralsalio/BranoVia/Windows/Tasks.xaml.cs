/*
 * Shows task cards from the cards index in a ribbon window and keeps a tray icon, reminder notices
 * and the account menus in step with the login state. Update is the core path: it opens the index,
 * queries cards for the current TaskStatus filter, then either replaces DataContext with a new
 * collection or merges into the existing one. Window_DataContextChanged mirrors that collection
 * into Items, which IncompleteItems and UpdateSystemTray read. Lockdown re-derives menu visibility
 * and the tray icon from IsLoggedIn and should run after anything changes either. Closing only
 * hides the window unless Quit set Quitting first, and one shared instance lives in the static
 * Default.
 */
using MvvmFoundation.Wpf;
using Hardcodet.Wpf.TaskbarNotification;
using Ralsalio.BranoVia.Properties;
using Ralsalio.Card;
using Ralsalio.Controls;
using Ralsalio.Ipc;
using Ralsalio.Settings;
using Ralsalio.Web;
using System.Windows.Controls.Ribbon;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TaskStatus = Ralsalio.Card.TaskStatus;
using Task = System.Threading.Tasks.Task;

namespace Ralsalio.BranoVia.Windows
{
    /// <summary>
    /// Interaction logic for Tasks.xaml
    /// </summary>
    public partial class Tasks : RibbonWindow
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Relative sound path passed to WpfUtil.Play whenever a reminder is shown and the
        /// Reminder_PlaySound setting is on.
        /// </summary>
        public static string UriReminder = "Resources/Notifications/Reminder3.wav";
        /// <summary>
        /// UpdateSystemTray picks one of these four tray icons from two facts: whether any overdue,
        /// unfinished task is listed, and whether IsLoggedIn is false or true.
        /// </summary>
        public static string UriAgentOrangeErr = "pack://application:,,,/Ralsalio%20Agent;component/Resources/Icons/agent-orange-err.ico";
        public static string UriAgentErr = "pack://application:,,,/Ralsalio%20Agent;component/Resources/Icons/agent-err.ico";
        public static string UriAgentOrange = "pack://application:,,,/Ralsalio%20Agent;component/Resources/Icons/agent-orange.ico";
        public static string UriAgent = "pack://application:,,,/Ralsalio%20Agent;component/Resources/Icons/agent.ico";

        /// <summary>
        /// Static, so it is shared by every instance. It is set just before each ShowBalloonTip to
        /// "AgentStarted", "Reminder" or "NotLoggedIn", read by TaskbarIcon_TrayBalloonTipClicked
        /// to choose the click action, then cleared.
        /// </summary>
        private static string BalloonTipContext;

        /// <summary>
        /// Three states: null means unknown (before CheckCredentials finishes, or while the login
        /// dialog is open), and only an explicit false counts as logged out in AssemblyTitle and
        /// UpdateSystemTray.
        /// </summary>
        private bool? IsLoggedIn = null;

        /// <summary>
        /// Window_Closing cancels every close while this is false, so only Quit lets the window
        /// really close.
        /// </summary>
        private bool Quitting = false;

        /// <summary>
        /// Captured in the constructor after InitializeComponent and before LoadSettings, so these
        /// hold the size from the XAML rather than the saved size.
        /// </summary>
        private double OriginalHeight;
        private double OriginalWidth;

        private TaskStatus _TaskStatus = TaskStatus.Pending;
        /// <summary>
        /// The setter pushes a new value into both the ribbon and the task list, and only when the
        /// value differs. Update reads it to choose which index query fills the list.
        /// </summary>
        private TaskStatus TaskStatus
        {
            get
            {
                return _TaskStatus;
            }

            set
            {
                if (_TaskStatus != value)
                {
                    _TaskStatus = value;
                    this.TasksControl.TasksRibbon.TaskStatus = value;
                    this.TasksControl.Tasks.TaskStatus = value;
                }
            }
        }
        
        /// <summary>
        /// Assigned only by Window_DataContextChanged, so it is the same collection as DataContext.
        /// It stays null until the first Update.
        /// </summary>
        private ObservableCollection<CardViewModel> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Filters Items down to cards that have a task, are overdue and have no completion time.
        /// These drive the orange tray icon and whether the list is cleared on close.
        /// </summary>
        private IEnumerable<CardViewModel> IncompleteItems
        {
            get
            {
                return from Item in Items
                       where Item.Card != null &&
                            !Item.Card.Meta.IsTaskEmpty &&
                            Item.Card.Meta.IsTaskOverdue &&
                            !Item.Card.Meta.TaskCompleted.HasValue
                       select Item;
            }
        }

        /// <summary>
        /// Gets the title of the assembly.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // A null IsLoggedIn leaves the bare product name. Only an explicit false appends
                // the log-in hint, and the result becomes the tray tooltip.
                string Title = Product.AgentR;
                if (this.IsLoggedIn != null && this.IsLoggedIn == false)
                    Title = String.Format("{0} - You're currently\nnot logged in. Please right click to log in", Title);
                return Title;
            }
        }

        /// <summary>
        /// Gets the default instance
        /// </summary>
        public static Tasks Default
        {
            // The shared window. CreateDefault and ShowDefault create it on demand, and a close
            // during Quit sets it back to null.
            get;
            set;
        }

        /// <summary>
        /// The plus client.
        /// </summary>
        private PlusClient PlusClient = new PlusClient(Ralsalio.Env.RalsalioPlusPath,
            Properties.Settings.Default.Plus_ServiceName, Process.GetCurrentProcess().SessionId);

        #region Setup

        /// <summary>
        /// The saved size is applied after the XAML size is recorded. The credential check runs in
        /// the background, so IsLoggedIn is still null when the constructor returns.
        /// </summary>
        public Tasks()
        {
            InitializeComponent();
            this.OriginalHeight = this.Height;
            this.OriginalWidth = this.Width;

            LoadSettings();
            CheckCredentials();
        }
        
        /// <summary>
        /// DataContext is still null at this point, so this first Update builds a fresh collection
        /// instead of merging.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Update(false);
            
            this.Lockdown();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Settings are saved on every close attempt, including the usual case where the window
            // only hides.
            SaveSettings();

            // The close is cancelled unless Quit set Quitting, so the window normally just hides
            // and stays alive for the tray.
            e.Cancel = !Quitting;

            if (this.Quitting)
                Default = null;
            else
            {
                // When nothing overdue and unfinished remains, the hidden list is emptied. For
                // example, three completed cards with no overdue task are cleared, and the next
                // ShowReminders repopulates them through Merge.
                if (this.Items != null && this.Items.Count > 0 && this.IncompleteItems.Count() == 0)
                {
                    this.Items.Clear();
                    this.TasksControl.Tasks.Refresh();
                    this.TasksControl.Tasks.AutoSizeColumns();
                }
                    
                this.Hide();
            }

            if (!e.Cancel && this == Default)
                Default = null;
        }

        /// <summary>
        /// Keeps Items pointing at whatever collection Update assigned. A DataContext of any other
        /// type leaves Items unchanged.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is ObservableCollection<CardViewModel>)
                this.Items = this.DataContext as ObservableCollection<CardViewModel>;
        }

        /// <summary>
        /// Creates the default instance
        /// </summary>
        public static void CreateDefault()
        {
            if (Default == null)
                Default = new Tasks();

            Default.Lockdown();
        }

        /// <summary>
        /// The status is applied only if the window was hidden, and TaskStatus.Any keeps the
        /// current filter; see ShowReminders.
        /// </summary>
        public static void ShowDefault(TaskStatus TaskStatus)
        {
            if (Default == null)
                Default = new Tasks();

            Default.ShowReminders(TaskStatus);
        }

        /// <summary>
        /// Called after InitializeComponent because it writes to TasksControl. A stored -1 means
        /// "never saved" and keeps the XAML value.
        /// </summary>
        private void LoadSettings()
        {
            // window size/position
            Properties.Settings Settings = Properties.Settings.Default;

            if (Settings.Tasks_Width != -1)
                this.Width = Settings.Tasks_Width;

            if (Settings.Tasks_Height != -1)
                this.Height = Settings.Tasks_Height;

            if (Settings.Tasks_SummaryHeight != -1)
                this.TasksControl.Tasks.SummaryHeight = Settings.Tasks_SummaryHeight;

            if (Settings.Tasks_PreviewWidth != -1)
                this.TasksControl.Tasks.PreviewWidth = Settings.Tasks_PreviewWidth;

            if (Settings.Tasks_PreviewImageHeight != -1)
                this.TasksControl.Tasks.PreviewImageHeight = Settings.Tasks_PreviewImageHeight;

            this.TasksControl.Tasks.PreviewVisible = Settings.Tasks_PreviewVisible;
            this.TasksControl.TasksRibbon.IsMinimised = Settings.Tasks_RibbonIsMinimised;
            this.WindowState = Settings.Tasks_WindowState;
        }

        private void SaveSettings()
        {
            Properties.Settings Settings = Properties.Settings.Default;

            Settings.Tasks_Width = this.Width;
            Settings.Tasks_Height = this.Height;
            Settings.Tasks_WindowState = this.WindowState;
            Settings.Tasks_SummaryHeight = this.TasksControl.Tasks.SummaryHeight;
            Settings.Tasks_PreviewWidth = this.TasksControl.Tasks.PreviewWidth;
            Settings.Tasks_PreviewImageHeight = this.TasksControl.Tasks.PreviewImageHeight;
            Settings.Tasks_PreviewVisible = this.TasksControl.Tasks.PreviewVisible;
            Settings.Tasks_RibbonIsMinimised = this.TasksControl.TasksRibbon.IsMinimised;
            Settings.Save();
        }

        /// <summary>
        /// Skipped in the designer. User settings load on a worker thread, and the login state is
        /// then worked out on the UI thread through BeginInvoke because it touches the ribbon and
        /// the menus.
        /// </summary>
        private void CheckCredentials()
        {
            if (WpfUtil.IsInDesignMode)
                return;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    UserSettings.Load(SqlUtil.SharedDatabase);

                    // First rule: logged in if a password is stored and the service either hasn't
                    // decided (null) or reports true. When subscription settings exist they
                    // replace that: a password plus any of service-not-false, trial eligibility or
                    // Plus trial. For example, a stored password with Service.LoggedIn false and
                    // EligibleForTrial true gives false under the first rule and true under the
                    // second.
                    System.Action Action = () =>
                    {
                        // check that username/password is present
                        IsLoggedIn = !UserSettings.EmptyPassword && (Service.LoggedIn == null || (bool)Service.LoggedIn == true);

                        // check if we're eligible for a trial or if we're out of trial days
                        if (UserSettings.SubscriptionSettings != null)
                            IsLoggedIn = !UserSettings.EmptyPassword &&
                                (Service.LoggedIn != false || UserSettings.SubscriptionSettings.EligibleForTrial || UserSettings.SubscriptionSettings.PlusTrial);

                        this.TasksControl.TasksRibbon.CheckCredentials();
                        Lockdown();
                    };

                    Dispatcher.BeginInvoke(Action);
                }
                catch (Exception Bummer)
                {
                    // Rethrowing inside a dispatcher call moves the failure onto the UI thread,
                    // where it is not lost with the worker task.
                    Action Bomb = () =>
                    {
                        throw Bummer;
                    };

                    Dispatcher.Invoke(Bomb);
                }
            });
        }

        #endregion
        
        #region UI functions
        /// <summary>
        /// Hides the four debug menu entries on every call. Sign-up and log-in show for both null
        /// and false, while the account menu shows only for true. The tray icon is refreshed last.
        /// </summary>
        private void Lockdown()
        {
            this.DebugUpdateListMenu.Visibility = System.Windows.Visibility.Collapsed;
            this.DebugIndexMenu.Visibility = System.Windows.Visibility.Collapsed;
            this.DebugPauseMenu.Visibility = System.Windows.Visibility.Collapsed;
            this.DebugSeparator.Visibility = System.Windows.Visibility.Collapsed;

            // Account
            this.AccountSignUpMenu.Visibility = (IsLoggedIn == true) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.AccountLogInMenu.Visibility = (IsLoggedIn == true) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.AccountMenu.Visibility = (IsLoggedIn == true) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // taskbar icon
            UpdateSystemTray();
        }

        /// <summary>
        /// Pass an already open index to reuse it. With null, a private index is opened and closed
        /// here. The ribbon gets the cards with reminders due now, which Notify later counts.
        /// </summary>
        private void LockdownReminders(CardsIndex CardsIndex)
        {
            bool OpenIndex = (CardsIndex == null);
            if (OpenIndex)
            {
                CardsIndex = new CardsIndex();
                CardsIndex.Open(Env.CardsIndexFolder);
            }

            this.TasksControl.TasksRibbon.IncompleteItems = CardsIndex.Reminders(DateTime.Now);
            this.TasksControl.TasksRibbon.CheckReminders();

            if (OpenIndex && CardsIndex != null)
                CardsIndex.Close();
        }

        #endregion

        #region Window functions

        public void Quit()
        {
            // The flag must be set before Shutdown so that Window_Closing lets the close go
            // through instead of hiding.
            Quitting = true;
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// IsLoggedIn is null while the dialog is open. The finally block restores the previous
        /// value if the dialog is cancelled or throws, so only a confirmed login changes the state.
        /// </summary>
        private void LogIn()
        {
            bool? OldIsLoggedIn = IsLoggedIn;
            try
            {
                IsLoggedIn = null;
                Ralsalio.BranoVia.Windows.LogIn LogIn = new Ralsalio.BranoVia.Windows.LogIn();
                if (LogIn.ShowDialog() == true)
                {
                    IsLoggedIn = true;
                    PlusClient.LoggedIn(true, LogIn.UsernameChanged);

                    // download immediately if username changed
                    System.Action DownloadAction = () =>
                    {
                        if (LogIn.UsernameChanged)
                        {
                            if (App.Scheduler != null)
                            {
                                App.Scheduler.QueueJob("UpdateList", "Internet", "Manual", "Internet", new Dictionary<string, object>());
                                Log.Info("Download process started: Username changed");
                            }
                            else
                                Log.Info("Can't start download process - scheduler is not initialised");
                        }
                    };

                    Task.Factory.StartNew(DownloadAction);
                }
            }
            finally
            {
                if (IsLoggedIn == null)
                    IsLoggedIn = OldIsLoggedIn;
            }

            // Reached only when no exception escapes the dialog.
            Lockdown();
        }

        /// <summary>
        /// The stored password and subscription are cleared and saved before the service sign-out.
        /// Plus is then told about the logout, and the menus and tray are updated.
        /// </summary>
        private void LogOut()
        {
            UserSettings.Load(SqlUtil.SharedDatabase);
            UserSettings.ClearPassword();
            UserSettings.ClearSubscription();
            UserSettings.Save(SqlUtil.SharedDatabase);
            Service.SignOut();
            this.IsLoggedIn = false;
            PlusClient.LoggedIn(false, true);
            Lockdown();
        }

        private void ShowReminders(TaskStatus TaskStatus)
        {
            // A hidden window counts as new. Only then is the requested status applied, and only
            // when it is not Any, so tray double-clicks keep the current filter.
            bool NewWindow = (this.Visibility != System.Windows.Visibility.Visible);

            if (NewWindow)
                this.Show();
            this.Activate();

            if (NewWindow && TaskStatus != TaskStatus.Any)
                this.TaskStatus = TaskStatus;

            Update(false);

            // Columns are auto-sized only on first show, so widths the user set on an open window
            // stay.
            if (NewWindow)
                this.TasksControl.Tasks.AutoSizeColumns();

            if (this.WindowState == WindowState.Minimized)
                this.WindowState = WindowState.Normal;

            Lockdown();
        }

        private void ShowLog()
        {
            Ralsalio.BranoVia.Windows.Log.ShowDefault();
        }
        
        /// <summary>
        /// Reset forces a new collection. Otherwise rows are merged in place. Completed and
        /// Reminder have their own queries, and every other status, Pending and Any included, uses
        /// Incompleted.
        /// </summary>
        public void Update(bool Reset)
        {
            using (CardsIndex CardsIndex = new CardsIndex())
            {
                CardsIndex.Open(Env.CardsIndexFolder);

                IList<Ralsalio.Card.Base> Cards = null;
                switch (TaskStatus)
                {
                    case TaskStatus.Completed:
                        Cards = CardsIndex.Completed();
                        break;

                    case TaskStatus.Reminder:
                        Cards = CardsIndex.Reminders(DateTime.Now);
                        break;

                    default:
                        Cards = CardsIndex.Incompleted();
                        break;
                }

                if (this.DataContext != null && !Reset)
                {
                    Merge(Cards);
                }
                else
                {
                    // Assigning DataContext raises DataContextChanged, which sets Items to this
                    // new collection.
                    this.DataContext = 
                        new ObservableCollection<CardViewModel>(
                            from Card in Cards
                            select Joined(new CardViewModel(new Messenger()) { Card = Card }));

                    this.TasksControl.Tasks.Refresh();
                }

                // The open index is handed on, so the reminder check does not open a second one.
                LockdownReminders(CardsIndex);
                CardsIndex.Close();
            }
        }

        /// <summary>
        /// Merges the updated tasks into the list
        /// to avoid some flickering
        /// </summary>
        public void Merge(IList<Ralsalio.Card.Base> Reminders)
        {
            var ColumnAutoSized = false;

            // remove
            List<CardViewModel> Removables = new List<CardViewModel>();
            for (int i = 0; i < Items.Count(); i++)
            {
                bool Match = false;
                foreach (Ralsalio.Card.Base Card in Reminders)
                    if (Items[i].Card != null && Card.ShortCode == Items[i].Card.ShortCode &&
                        Card.CardId == Items[i].Card.CardId)
                    {
                        Match = true;
                        break;
                    }

                if (!Match)
                    Removables.Add(Items[i]);
            }
            foreach (CardViewModel Item in Removables)
                Items.Remove(Item);

            // add
            foreach (Ralsalio.Card.Base Card in Reminders)
            {
                int Index = -1;
                for (int i = 0; i < Items.Count; i++)
                    if (Items[i].Card != null && Items[i].Card.ShortCode == Card.ShortCode &&
                            Items[i].Card.CardId == Card.CardId)
                    {
                        Index = i;
                        break;
                    }

                if (Index == -1)
                    Items.Add(Joined(new CardViewModel(new Messenger()) { Card = Card }));
            }

            // update meta
            foreach (CardViewModel Item in Items)
                if (Item.Card != null)
                {
                    // Meta is reloaded for every row, not only new ones. An existing meta is
                    // overwritten only when the stored copy has a later Created value.
                    Ralsalio.Card.Meta Meta = Ralsalio.Card.Meta.NewMeta(Item.Card);
                    Meta.Load(SqlUtil.SharedDatabase);

                    if (Item.Card.Meta == null)
                    {
                        Item.Card.Meta = Meta;
                        ColumnAutoSized = true;
                    }
                    else if (Item.Card.Meta.Created < Meta.Created)
                    {
                        Item.Card.Meta.Copy(Meta);
                        ColumnAutoSized = true;
                    }
                }

            // update
            int Rowcount = this.TasksControl.Tasks.List.Items.Count;

            this.TasksControl.Tasks.Refresh();

            if (this.TasksControl.Tasks.List.Items.Count != Rowcount)
                ColumnAutoSized = true;

            if (ColumnAutoSized)
                this.TasksControl.Tasks.AutoSizeColumns();
        }

        /// <summary>
        /// A row's preview opens its card by sending "OpenCard" through the row's Messenger; the
        /// window's OpenCard command then starts Plus with the card.
        /// </summary>
        private CardViewModel Joined(CardViewModel Item)
        {
            // Item.Card is read when the message arrives, not when the handler is registered. The
            // same item is returned so the method can sit inside a LINQ select.
            Item.Messenger.Register<string>(CardViewModel.OpenCardMessage, p => Commands.OpenCard.Execute(Item.Card, this));
            return Item;
        }

        /// <summary>
        /// Only overdue, unfinished rows count. With IsLoggedIn null, neither logged-out nor
        /// logged-in branch matches, so the plain icon shows even when tasks are overdue. For
        /// example, two overdue tasks with IsLoggedIn false show the orange error icon.
        /// </summary>
        public void UpdateSystemTray()
        {
            int Tasks = 0;
            if (Items != null)
                Tasks = this.IncompleteItems.Count();

            if (Tasks > 0 && (IsLoggedIn == false))
                TaskbarIcon.IconSource = new BitmapImage(new Uri(UriAgentOrangeErr, UriKind.Absolute));
            else if (Tasks == 0 && (IsLoggedIn == false))
                TaskbarIcon.IconSource = new BitmapImage(new Uri(UriAgentErr, UriKind.Absolute));
            else if (Tasks > 0 && (IsLoggedIn == true))
                TaskbarIcon.IconSource = new BitmapImage(new Uri(UriAgentOrange, UriKind.Absolute));
            else
                TaskbarIcon.IconSource = new BitmapImage(new Uri(UriAgent, UriKind.Absolute));

            TaskbarIcon.ToolTipText = this.AssemblyTitle;
        }

        /// <summary>
        /// A null value is ignored entirely. False sets the "NotLoggedIn" context, so clicking the
        /// balloon opens the login dialog. The refresh goes through Tasks.Default, not this
        /// instance.
        /// </summary>
        public void LoggedIn(bool? IsLoggedIn)
        {
            if (IsLoggedIn == null)
                return;

            this.IsLoggedIn = IsLoggedIn;

            if (TaskbarIcon == null)
                return;

            if (IsLoggedIn == true)
                TaskbarIcon.HideBalloonTip();
            else
            {
                Tasks.BalloonTipContext = "NotLoggedIn";
                TaskbarIcon.ShowBalloonTip(About.Current.AssemblyTitle,
                        String.Format("You're currently not logged in. Click here to log in!", About.Current.AssemblyTitle),
                        BalloonIcon.Info);
            }

            Tasks.Default.Lockdown();
        }

        /// <summary>
        /// With context "AgentStarted", a click on this balloon does nothing.
        /// </summary>
        public void BalloonTip_AgentStarted()
        {
            if (TaskbarIcon == null)
                return;

            Tasks.BalloonTipContext = "AgentStarted";
            TaskbarIcon.ShowBalloonTip(About.Current.AssemblyTitle,
                    String.Format("{0} has started", About.Current.AssemblyTitle), BalloonIcon.Info);
        }

        /// <summary>
        /// Update runs first so the ribbon's reminder list, filled by LockdownReminders, is current
        /// before it is counted. Settings.Reload reads the persisted values, so a reminder method
        /// changed elsewhere takes effect here.
        /// </summary>
        public void Notify(TaskStatus TaskStatus)
        {
            // check
            Update(false);
            
            // update system tray icon
            UpdateSystemTray();

            // notice
            int IncompleteItems = 0;
            if (this.TasksControl.TasksRibbon.IncompleteItems != null)
                IncompleteItems = this.TasksControl.TasksRibbon.IncompleteItems.Count();

            Properties.Settings Settings = Properties.Settings.Default;
            Settings.Reload();
            switch (Settings.Reminder_Method)
            {
                case Ralsalio.Settings.ReminderMethod.Window:

                    if (IncompleteItems > 0)
                    {
                        ShowReminders(TaskStatus);

                        if (Settings.Reminder_PlaySound)
                            WpfUtil.Play(Tasks.UriReminder);
                    }
                    break;

                case Ralsalio.Settings.ReminderMethod.BalloonTip:
                    // The balloon is skipped while the window is visible. A visible but inactive
                    // window is instead brought forward by the block after the switch.
                    if (!this.IsVisible && TaskbarIcon != null && IncompleteItems > 0)
                    {
                        Tasks.BalloonTipContext = "Reminder";
                        TaskbarIcon.ShowBalloonTip(About.Current.AssemblyTitle,
                                String.Format("You have {0} reminder(s)", IncompleteItems),
                                BalloonIcon.Info);

                        if (Settings.Reminder_PlaySound)
                            WpfUtil.Play(Tasks.UriReminder);
                    }
                    break;
            }

            // Runs whatever the reminder method is: a window that is open but not focused is
            // re-activated whenever reminders exist.
            if (IncompleteItems > 0 && this.IsVisible && !this.IsActive)
            {
                ShowReminders(TaskStatus);

                if (Settings.Reminder_PlaySound)
                    WpfUtil.Play(Tasks.UriReminder);
            }
        }
        #endregion

        #region Commands
        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Any parameter other than null or a string is ignored.
            if (e.Parameter == null || e.Parameter is string)
                Ralsalio.Util.Help((string)e.Parameter);
        }

        private void LogIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LogIn();
        }

        private void Signup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Ralsalio.NetUtil.NavigateUrl(Ralsalio.Env.UrlSignUp);
        }

        private void LogOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LogOut();
        }

        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A new filter forces a full rebuild with Update(true) rather than a merge. Parameters
            // that are not a TaskStatus are ignored.
            if (e.Parameter != null && e.Parameter is TaskStatus)
            {
                this.TaskStatus = (TaskStatus)e.Parameter;

                this.Update(true);
            }
        }
        #endregion

        #region Events
        private void TaskbarIcon_TrayMouseDoubleClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any keeps the current filter when the window reappears.
            ShowReminders(TaskStatus.Any);
        }

        private void TaskbarIcon_TrayBalloonTipClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // An unknown or null context falls back to showing the reminders. The context is
            // cleared after every click.
            switch (Tasks.BalloonTipContext)
            {
                case "AgentStarted":
                    break;

                case "Reminder":
                    ShowReminders(TaskStatus.Any);
                    break;

                case "NotLoggedIn":
                    LogIn();
                    break;

                default:
                    ShowReminders(TaskStatus.Any);
                    break;
            }

            BalloonTipContext = null;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // do this because when binding a command to a MenuItem
            // all the parameters passed to Execute() are null variants
            // so it seems impossible to distinguish which menu item was clicked
            MenuItem menuItem = e.Source as MenuItem;
            switch (menuItem.Name)
            {
                case "RemindersMenu":
                    ShowReminders(TaskStatus.Any);
                    e.Handled = true;
                    break;

                case "ViewLogMenu":
                    // This case leaves e.Handled unset, unlike the others, so the click keeps
                    // routing.
                    ShowLog();
                    break;

                case "AccountSignUpMenu":
                    Commands.SignUp.Execute(null, this);
                    e.Handled = true;
                    break;

                case "AccountLogInMenu":
                    this.Dispatcher.Invoke((Action)(() =>
                        {
                            LogIn();
                        }), DispatcherPriority.Normal);
                    e.Handled = true;
                    break;

                case "AccountManageMenu":
                    Ralsalio.NetUtil.NavigateUrl(Ralsalio.Env.UrlMyAccount);
                    e.Handled = true;
                    break;

                case "AccountSettingsMenu":
                    Ralsalio.NetUtil.NavigateUrl(Ralsalio.Env.UrlMySettings);
                    e.Handled = true;
                    break;

                case "AccountLogOutMenu":
                    this.Dispatcher.Invoke((Action)(() =>
                        {
                            LogOut();
                        }), DispatcherPriority.Normal);
                    e.Handled = true;
                    break;

                case "DebugUpdateListMenu":
                    if (App.Scheduler != null)
                    {
                        App.Scheduler.QueueJob("UpdateList", "Internet", "Manual", "Internet", new Dictionary<string, object>());
                        Log.Info("Download process initiated manually");
                    }
                    else
                        Log.Info("Can't start download process - scheduler is not initialised");
                    
                    e.Handled = true;
                    break;

                case "DebugIndexMenu":
                    if (App.Scheduler != null)
                    {
                        App.Scheduler.QueueJob("Start", "Ralsalio", "Manual", "Ralsalio", new Dictionary<string, object>());
                        Log.Info("Index process initiated manually");
                    }
                    else
                        Log.Info("Can't start index process - scheduler is not initialised");

                    e.Handled = true;
                    break;

                case "DebugPauseMenu":
                    if (App.Scheduler != null)
                    {
                        // The item's checked state chooses the action: checked pauses the
                        // scheduler, unchecked resumes it.
                        if (this.DebugPauseMenu.IsChecked)
                        {
                            App.Scheduler.Pause();
                            Log.Info(String.Format("{0} Paused", About.Current.AssemblyTitle));
                        }
                        else
                        {
                            App.Scheduler.Resume();
                            Log.Info(String.Format("{0} Resumed", About.Current.AssemblyTitle));
                        }
                    }
                    else
                        Log.Info("Can't pause/resume scheduler - scheduler is not initialised");

                    e.Handled = true;
                    break;

                case "ExitMenu":
                    Quit();
                    e.Handled = true;
                    break;

                default:
                    break;
            }
        }

        private void OpenCard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only card parameters are handled. The card's ShortCode is passed as the command-line
            // argument to the Plus executable, and the user is told if that file is missing.
            if (e.Parameter is Ralsalio.Card.Base)
            {
                Ralsalio.Card.Base Card = (e.Parameter as Ralsalio.Card.Base);

                if (!System.IO.File.Exists(Ralsalio.Env.PlusPath))
                {
                    MessageBox.Show(String.Format("Can't find {0} ('{1}'). Is Plus installed?",
                        Product.Plus, Ralsalio.Env.PlusPath), 
                        Product.AgentR, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ProcessStartInfo StartInfo = new ProcessStartInfo(Ralsalio.Env.PlusPath, Card.ShortCode);
                Process.Start(StartInfo);

                this.TasksControl.Tasks.Refresh();
                this.TasksControl.Tasks.AutoSizeColumns();
            } 
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // don't do anything until window is initialized
            if (!this.IsLoaded)
                return;

            // Re-run on resize so the menus and tray icon reflect the current state.
            this.Lockdown();
        }

        /// <summary>
        /// The parameter is the list of changed ShortCodes. The tray updates at once on the UI
        /// thread. The meta save, the Plus notice and the reminder refresh run on a worker task.
        /// </summary>
        private void CardsUpdated_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // don't do anything if parameter isn't a list of ShortCodes
            if (!(e.Parameter is List<string>))
                return;

            UpdateSystemTray();

            // update the meta
            System.Action MetaAction = () =>
            {
                try
                {
                    var ShortCodes = e.Parameter as List<string>;

                    using (var CardsIndex = new CardsIndex())
                    {
                        CardsIndex.Open(Env.CardsIndexFolder);
                        // Build must run before any Index call. Each ShortCode is then indexed
                        // against the same open cards index.
                        var Workflow = new Ralsalio.Actions.SaveMetaWorkflow(SqlUtil.SharedDatabase, CardsIndex);
                        Workflow.Build();
                        foreach (var ShortCode in ShortCodes)
                            Workflow.Index(ShortCode);
                        CardsIndex.Close();
                    }
                    
                    // tell Plus
                    PlusClient PlusClient = new PlusClient(
                        Ralsalio.Env.RalsalioPlusPath,
                        Properties.Settings.Default.Plus_ServiceName,
                        Process.GetCurrentProcess().SessionId);
                    if (e.Parameter is List<string>)
                        PlusClient.CardsUpdated(ShortCodes);
                        
                    // LockdownReminders touches ribbon controls, so it runs through
                    // Dispatcher.Invoke. It receives null and opens its own index, because the one
                    // above is already closed.
                    System.Action Lockdown = () =>
                    {
                        LockdownReminders(null);
                    };

                    this.Dispatcher.Invoke(Lockdown);
                }
                catch (Exception Bummer)
                {
                    // Failures in the worker are rethrown on the UI thread through the dispatcher
                    // rather than dropped with the task.
                    System.Action Ignore = () =>
                    {
                        throw Bummer;
                    };

                    this.Dispatcher.Invoke(Ignore);
                }
            };

            Task.Factory.StartNew(MetaAction);
        }
        #endregion
    }
}
