/*
 * A user control that shows one message with a severity status, optional action text and a close
 * image, all held in dependency properties so the XAML can bind to them. Status, Message and
 * Action are set together by the Info, Warn, Error, Custom and ErrorException helpers, and reset
 * by Clear, which puts the bar back to Info with no message or action. Clear(bool) can keep an
 * Error or Warning in place, and a click on the close image clears the bar without that check.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Ralsalio.Controls
{
    public partial class OldInfoBar : UserControl
    {
        /// <summary>
        /// Defaults to Info, so a new bar and a cleared bar report the same status.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(InfoBarStatus), typeof(OldInfoBar), new UIPropertyMetadata(InfoBarStatus.Info));

        public InfoBarStatus Status
        {
            get { return (InfoBarStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(OldInfoBar), new UIPropertyMetadata(null));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.Register("Action", typeof(string), typeof(OldInfoBar), new UIPropertyMetadata(null));

        public string Action
        {
            get { return (string)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }

        /// <summary>
        /// Defaults to true; the close image that this flag toggles is the one whose click handler
        /// calls Clear().
        /// </summary>
        public static readonly DependencyProperty ShowCloseProperty =
            DependencyProperty.Register("ShowClose", typeof(bool), typeof(OldInfoBar), new UIPropertyMetadata(true));

        public bool ShowClose
        {
            get { return (bool)GetValue(ShowCloseProperty); }
            set { SetValue(ShowCloseProperty, value); }
        }

        /// <summary>
        /// Computed from Status on every read and not a dependency property, so it raises no change
        /// notification of its own when Status changes.
        /// </summary>
        public bool Important
        {
            get { return Status == InfoBarStatus.Error || Status == InfoBarStatus.Warning; }
        }

        /// <summary>
        /// Format strings for callers to fill with string.Format: {0} appears twice in the first
        /// message, and the second message also takes {1}.
        /// </summary>
        public const string AgentNotRunningMessage = "{0} is not running. {0} is required to keep cards up-to-date. We recommend starting it.";
        public const string AgentNotRunningAction = "Start Agent";
        public const string NotLoggedInMessage = "You're currently not logged in. Logging in allows {0} to sync with your cloud Account and download Card updates and any new Cards you have Grabbed from {1}.";
        public const string NotLoggedInAction = "Log In";

        public static readonly DependencyProperty NoDressingProperty =
            DependencyProperty.Register("NoDressing", typeof(bool), typeof(OldInfoBar), new UIPropertyMetadata(false));

        public bool NoDressing
        {
            get { return (bool)GetValue(NoDressingProperty); }
            set { SetValue(NoDressingProperty, value); }
        }

        public OldInfoBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Puts the exception's message and stack trace on separate lines; unlike the other
        /// helpers, it does not touch Action, so any earlier action text stays.
        /// </summary>
        public void ErrorException(Exception Bummer)
        {
            Status = InfoBarStatus.Error;
            Message = string.Format("{0}\n{1}", Bummer.Message, Bummer.StackTrace);
        }

        /// <summary>
        /// Info, Warn and Error all null out Action, so a helper call drops any action text left
        /// from an earlier Custom call.
        /// </summary>
        public void Info(string Message)
        {
            Status = InfoBarStatus.Info;
            this.Message = Message;
            Action = null;
        }

        public void Warn(string Message)
        {
            Status = InfoBarStatus.Warning;
            this.Message = Message;
            Action = null;
        }

        public void Error(string Message)
        {
            Status = InfoBarStatus.Error;
            this.Message = Message;
            Action = null;
        }

        /// <summary>
        /// The only setter besides Custom(ToastParameter) that can give the bar a non-null Action;
        /// with the default argument, Action is cleared.
        /// </summary>
        public void Custom(string Message, InfoBarStatus Status, string Action = null)
        {
            this.Status = Status;
            this.Message = Message;
            this.Action = Action;
        }

        public void Custom(ToastParameter ToastParameter)
        {
            Status = ToastParameter.InfoBarStatus;
            Message = ToastParameter.Message;
            Action = ToastParameter.Action;
        }

        /// <summary>
        /// With ProtectImportant false this always clears; with true it clears only when Status is
        /// neither Error nor Warning, so a Warning survives Clear(true) but an Info does not.
        /// </summary>
        public void Clear(bool ProtectImportant)
        {
            if (!ProtectImportant || !Important)
            {
                Clear();
            }
        }

        public void Clear()
        {
            Status = InfoBarStatus.Info;
            Message = null;
            Action = null;
        }

        /// <summary>
        /// Clears unconditionally, so the user can dismiss even an Error or Warning.
        /// </summary>
        private void CloseImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Clear();
        }

        private void Action_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
