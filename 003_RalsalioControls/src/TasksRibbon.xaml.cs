using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralsalio.Settings;
using Ralsalio.Web;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for TasksRibbon.xaml: the ribbon of the Agent's tasks window. It shows which
    /// tasks are listed, the reminders that are due and the account buttons that fit the credentials.
    /// </summary>
    public partial class TasksRibbon : UserControl
    {
        public TasksRibbon()
        {
            InitializeComponent();
            ShowTaskStatus();
        }

        private Ralsalio.Card.TaskStatus mTaskStatus = Ralsalio.Card.TaskStatus.Pending;
        /// <summary>
        /// The status the list shows; the matching Show button is checked.
        /// </summary>
        public Ralsalio.Card.TaskStatus TaskStatus
        {
            get { return mTaskStatus; }
            set
            {
                mTaskStatus = value;
                ShowTaskStatus();
            }
        }

        public bool IsMinimised
        {
            get { return Ribbon.IsMinimized; }
            set { Ribbon.IsMinimized = value; }
        }

        /// <summary>
        /// The cards whose task reminders are due; CheckReminders shows their number.
        /// </summary>
        public IList<Ralsalio.Card.Base> IncompleteItems { get; set; }

        private void ShowTaskStatus()
        {
            ShowPending.IsChecked = TaskStatus == Ralsalio.Card.TaskStatus.Pending;
            ShowOnGoing.IsChecked = TaskStatus == Ralsalio.Card.TaskStatus.OnGoing;
            ShowComplete.IsChecked = TaskStatus == Ralsalio.Card.TaskStatus.Complete;
        }

        /// <summary>
        /// Shows Log In and Sign Up while there are no usable credentials, Log Out otherwise: a stored
        /// password is needed, and the service must not have refused the log-in unless a trial is open.
        /// </summary>
        public void CheckCredentials()
        {
            bool isLoggedIn = !UserSettings.EmptyPassword && (Service.LoggedIn != false
                || (UserSettings.SubscriptionSettings != null && (UserSettings.SubscriptionSettings.EligibleForTrial || UserSettings.SubscriptionSettings.PlusTrial)));

            LogInButton.Visibility = isLoggedIn ? Visibility.Collapsed : Visibility.Visible;
            SignUpButton.Visibility = isLoggedIn ? Visibility.Collapsed : Visibility.Visible;
            LogOutButton.Visibility = isLoggedIn ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows how many reminders are due, e.g. "2 reminders due".
        /// </summary>
        public void CheckReminders()
        {
            int count = IncompleteItems == null ? 0 : IncompleteItems.Count();
            RemindersStatus.Text = count == 0 ? "No reminders due" : string.Format("{0} reminder{1} due", count, count == 1 ? "" : "s");
        }
    }
}
