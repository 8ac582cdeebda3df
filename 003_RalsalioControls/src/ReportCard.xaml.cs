/*
 * A form for reporting a card to Zendesk, driven by a CardViewModel passed in as DataContext.
 * Setting that DataContext picks up the shared database and builds a Zendesk client from user
 * settings. When the control first becomes visible, a deferred dispatcher call checks or prepares
 * Zendesk, pre-fills Request, and loads the category list. The Send command stays disabled until
 * that loading has finished with Zendesk online. A send validates the form, submits the report,
 * and on success saves the entered name and email back into user settings. Loading and send state
 * reach the XAML through INotifyPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsalio.Settings;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for ReportCard.xaml
    /// </summary>
    public partial class ReportCard : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public CardViewModel CardViewModel
        {
            get;
            private set;
        }

        public Sql.RalsalioDatabase Database
        {
            get;
            private set;
        }

        public Feedback.RalsalioZendesk Zendesk
        {
            get;
            private set;
        }

        private Feedback.Request mRequest = new Feedback.Request();
        public Feedback.Request Request { get { return mRequest; } set { if (mRequest != value) { mRequest = value; OnPropertyChanged("Request"); } } }

        /// <summary>
        /// Starts true so Send stays disabled until the visibility handler has finished or failed
        /// its Zendesk check.
        /// </summary>
        private bool mIsLoadingZendesk = true;
        public bool IsLoadingZendesk { get { return mIsLoadingZendesk; } set { if (mIsLoadingZendesk != value) { mIsLoadingZendesk = value; OnPropertyChanged("IsLoadingZendesk"); } } }

        /// <summary>
        /// null means no send has been attempted yet, false means the last submission returned no
        /// ticket id, and true means it succeeded.
        /// </summary>
        private bool? mIsSent = null;
        public bool? IsSent { get { return mIsSent; } set { if (mIsSent != value) { mIsSent = value; OnPropertyChanged("IsSent"); } } }

        private bool mIsZendeskOnline = true;
        public bool IsZendeskOnline { get { return mIsZendeskOnline; } set { if (mIsZendeskOnline != value) { mIsZendeskOnline = value; OnPropertyChanged("IsZendeskOnline"); } } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string Name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(Name));
            }
        }

        /// <summary>
        /// Net count of validation errors currently shown: Validation_Error adds one for each error
        /// added and takes one away for each error removed.
        /// </summary>
        private int ErrorCount;

        public ReportCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a CardViewModel context sets these members, and the visibility handler's loading
        /// code relies on Database and Zendesk being set here.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CardViewModel)
            {
                CardViewModel = this.DataContext as CardViewModel;
                Database = SqlUtil.SharedDatabase;
                Zendesk = new Feedback.RalsalioZendesk(UserSettings.ZendeskSettings);
            }
        }

        /// <summary>
        /// Set before any slow work in Send_Executed so Send_CanExecute turns the command off. It
        /// is cleared only when validation fails, so after any submission attempt, success or
        /// failure, the button stays disabled.
        /// </summary>
        private bool Sending;

        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added) ErrorCount++;
            else ErrorCount--;
        }

        private void Send_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the event handled stops the CanExecute query from routing further up the
            // tree.
            e.CanExecute = (!IsLoadingZendesk && IsZendeskOnline && !Sending);
            e.Handled = true;
        }

        private void Send_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Sending = true;
            WpfUtil.DoEvents();

            // The check below sees only the errors that have reached Validation_Error by the time
            // Validate returns; any error aborts the send and re-enables the command.
            Request.Validate();
            if (ErrorCount > 0)
            {
                Sending = false;
                return;
            }

            ReportButton.Content = "Sending";
            int? zendeskID = null;
            // The card's Aux type picks the source: an Auxiliary.Outlook aux sends
            // AppSource.OutlookAddin, and anything else sends AppSource.Plus. A null return means
            // no ticket was created.
            zendeskID = Zendesk.ReportCard(CardViewModel.Card, Request, CardViewModel.Card.Aux is Ralsalio.Card.Auxiliary.Outlook ? Feedback.AppSource.OutlookAddin : Feedback.AppSource.Plus);

            if (zendeskID == null)
            {
                IsSent = false;
                ReportButton.Content = "Report Failed";
            }
            else
            {
                IsSent = true;
                ReportButton.Content = "Report Sent";

                // Name and email are saved only after a successful send, and they pre-fill Request
                // the next time the form loads.
                UserSettings.ZendeskSettings.UserName = Request.Name;
                UserSettings.ZendeskSettings.UserEmail = Request.Email;
                UserSettings.Save(Database);
            }
        }

        /// <summary>
        /// Work runs only when the control becomes visible while loading is still pending.
        /// ContextIdle priority defers it until the dispatcher is idle, after the control has
        /// rendered.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (WpfUtil.IsInDesignMode) return;

            if (IsVisible)
            {
                if (IsLoadingZendesk)
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        try
                        {
                            // Marked offline up front so Send stays disabled while the check runs.
                            IsZendeskOnline = false;

                            Actions.ZendeskWorkflow ZendeskWorkflow = new Actions.ZendeskWorkflow(Database, Zendesk);

                            if (ZendeskWorkflow.IsZendeskReady)
                            {
                                // Returns here without clearing IsLoadingZendesk, so the next time
                                // the control becomes visible the check runs again.
                                if (!ZendeskWorkflow.IsZendeskOnline()) return;
                            }
                            else
                            {
                                // When preparation fails, loading is marked finished, so no later
                                // visibility change retries it.
                                if (!ZendeskWorkflow.PrepareZendesk())
                                {
                                    IsLoadingZendesk = false;
                                    IsZendeskOnline = false;
                                    return;
                                }
                            }

                            IsZendeskOnline = true;

                            if (CardViewModel != null && CardViewModel.Card != null)
                            {
                                // For example, title "Foo" with group "Bar" gives "Report Card -
                                // Foo (Bar)"; an empty or null group gives "Report Card - Foo".
                                Request.Subject = string.Format("Report Card - {0}{1}", CardViewModel.Card.CardTitle, string.IsNullOrEmpty(CardViewModel.Card.CardGroupDisplay) ? "" : string.Format(" ({0})", CardViewModel.Card.CardGroupDisplay));
                                Request.RalsalioProduct = Zendesk.RalsalioProductMatching("plus");
                                Request.RalsalioVersion = Zendesk.RalsalioPlusVersionMatching("0.1.0");
                                Request.Name = UserSettings.ZendeskSettings.UserName;
                                Request.Email = UserSettings.ZendeskSettings.UserEmail;
                            }

                            // Fields are fetched once and reused; the category list comes from the
                            // "Api PC Categories" field's options.
                            if (((Feedback.Zendesk)Zendesk).Fields == null)
                            {
                                ((Feedback.Zendesk)Zendesk).GetFields();
                            }

                            Category.ItemsSource = ((Feedback.Zendesk)Zendesk).Fields["Api PC Categories"].Options;

                            // Reached only on full success, which together with IsZendeskOnline
                            // true enables Send.
                            IsLoadingZendesk = false;
                        }
                        catch (Web.InternetConnectionException ex)
                        {
                            IsLoadingZendesk = false;
                            IsZendeskOnline = false;
                            Log.Debug("Cannot check access to Zendesk - no Internet Connection", ex);
                        }
                        catch (Web.ServerOfflineException ex)
                        {
                            IsLoadingZendesk = false;
                            IsZendeskOnline = false;
                            Log.Warn("Zendesk server is unavailable", ex);
                        }
                        catch (Feedback.ZendeskException ex)
                        {
                            IsLoadingZendesk = false;
                            IsZendeskOnline = false;
                            Log.Warn(ex.Message, ex);
                        }
                    }));
                }
            }
        }
    }
}
