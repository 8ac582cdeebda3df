/*
 * Drives the subscription screen through bindable busy, login, user-name, info-bar and settings
 * state, plus five commands: trial start, subscription check, activation acknowledgement and two
 * browser navigations. StartTrial and Check sign in through Web.Service, reload and save
 * UserSettings in the shared database, and report outcomes by sending ExceptionMessage with a
 * MessageViewModel over the inherited Messenger. Both do nothing when no Messenger is set.
 * StartTrialMessage is sent only after a successful sign-in and load, while
 * CheckSubscriptionMessage follows every check that does not throw. StartTrial, Check and
 * Acknowledge set IsWorking while they run and clear it in finally blocks.
 */
using Ralsalio.Settings;
using MvvmFoundation.Wpf;
using NLog;
using System;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ralsalio.Controls
{
    public class SubscriptionViewModel : BaseViewModel
    {
        /// <summary>
        /// Broadcast after a trial start completes and after a subscription check finishes, so
        /// other listeners can refresh.
        /// </summary>
        public const string StartTrialMessage = "StartTrial";
        public const string CheckSubscriptionMessage = "CheckSubscription";

        private static Logger Log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// True while StartTrial, Check or Acknowledge is running, so the view can show progress.
        /// </summary>
        private bool mIsWorking;
        public bool IsWorking { 
            get { return mIsWorking; }
            set { 
                if (value != mIsWorking) { 
                    mIsWorking = value;
                    RaisePropertyChanged("IsWorking");
                }
            }
        }
        private bool mIsLoggedIn;
        public bool IsLoggedIn { 
            get { return mIsLoggedIn; }
            set {
                if (value != mIsLoggedIn) { 
                    mIsLoggedIn = value;
                    RaisePropertyChanged("IsLoggedIn");
                }
            }
        }
        private string mUserName;
        public string UserName {
            get { return mUserName; }
            set {
                if (value != mUserName) { 
                    mUserName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }
        private bool mShowInfoBar;
        public bool ShowInfoBar { 
            get { return mShowInfoBar; }
            set { 
                if (value != mShowInfoBar) { 
                    mShowInfoBar = value;
                    RaisePropertyChanged("ShowInfoBar");
                }
            }
        }
        private SubscriptionSettings mSettings;
        public SubscriptionSettings Settings { 
            get { return mSettings; } 
            set { 
                if (value != mSettings) {
                    mSettings = value;
                    RaisePropertyChanged("Settings");
                }
            }
        }
        /// <summary>
        /// Kept from the constructor, which rejects a null dispatcher.
        /// </summary>
        private Dispatcher Dispatcher;

        private AsyncDelegateCommand mStartTrialCommand;
        public ICommand StartTrialCommand 
        { get { 
            if (mStartTrialCommand == null) { 
                // Each command wraps one private work method and is created lazily, like the
                // commands in the base class.
                mStartTrialCommand = new AsyncDelegateCommand(()=>{
                    StartTrial();
                });
            }
            return mStartTrialCommand;
        } }
        private AsyncDelegateCommand mBuyCommand;
        public ICommand BuyCommand
        {
            get
            {
                if (mBuyCommand == null)
                {
                    mBuyCommand = new AsyncDelegateCommand(() =>
                    {
                        Buy();
                    });
                }
                return mBuyCommand;
            }
        }

        private AsyncDelegateCommand mCheckCommand;
        public ICommand CheckCommand
        {
            get
            {
                if (mCheckCommand == null)
                {
                    mCheckCommand = new AsyncDelegateCommand(() =>
                    {
                        Check();
                    });
                }
                return mCheckCommand;
            }
        }
        private AsyncDelegateCommand mAcknowledgeCommand;
        public ICommand AcknowledgeCommand
        {
            get
            {
                if (mAcknowledgeCommand == null)
                {
                    mAcknowledgeCommand = new AsyncDelegateCommand(() =>
                    {
                        Acknowledge();
                    });
                }
                return mAcknowledgeCommand;
            }
        }
        private AsyncDelegateCommand mFaqCommand;
        public ICommand FaqCommand
        {
            get
            {
                if (mFaqCommand == null)
                {
                    mFaqCommand = new AsyncDelegateCommand(() =>
                    {
                        Faq();
                    });
                }
                return mFaqCommand;
            }
        }

        public SubscriptionViewModel(Dispatcher Dispatcher) {
            if (Dispatcher == null) { throw new ArgumentNullException("Dispatcher"); }
            this.Dispatcher = Dispatcher;
        }
        /// <summary>
        /// Refreshes Settings, UserName and IsLoggedIn from stored user settings and the service
        /// state. UserName is unprotected from its secure string, or set to empty when no name is
        /// stored.
        /// </summary>
        public void CheckCredentials() { 
            Settings = UserSettings.SubscriptionSettings;
            UserName= UserSettings.Username == null ? "" : Util.ToUnsecureString(Util.Unprotect(UserSettings.Username));
            // Being logged in needs a stored password and at least one of these: a sign-in state
            // that is true or still unknown (null counts as logged in), trial eligibility, or an
            // active Plus trial.
            IsLoggedIn = !UserSettings.EmptyPassword && ((Web.Service.LoggedIn ?? true) || Web.Service.EligibleForTrial || Web.Service.PlusTrial);
            // When stored subscription settings exist, their trial flags replace the service's
            // flags. For example, LoggedIn false, stored EligibleForTrial true and a password
            // present gives true.
            if (Settings != null) { 
                IsLoggedIn = !UserSettings.EmptyPassword && ((Web.Service.LoggedIn ?? true) || UserSettings.SubscriptionSettings.EligibleForTrial || UserSettings.SubscriptionSettings.PlusTrial);
            }
        }
        private void StartTrial() {
            // Without a Messenger no outcome could be reported, so the trial start is skipped
            // entirely.
            if (Messenger == null) { return; }
            // Clears any earlier error message before new work begins.
            Messenger.NotifyColleagues(ClearExceptionMessage);            
            IsWorking = true;
            try { 
                // The device id is sent as the database key only when the service has no key set
                // yet. Otherwise null is passed.
                string DatabaseKey = Web.Service.DatabaseKeySet ? null : Env.DeviceId.ToString();
                bool Success = Web.Service.SignIn(UserSettings.Username, UserSettings.Password, DatabaseKey);
                if (!Success)
                {
                    Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info("Log in failed"));
                    Log.Error("Cannot access database");
                    return;
                }
                // Copies taken before UserSettings.Load are written back with Set after it, so the
                // credentials just used to sign in are the ones kept.
                SecureString Username = UserSettings.Username.Copy();
                SecureString Password = UserSettings.Password.Copy();
                if (Success)
                {
                    // A failed load reports the error and returns before anything is saved, so
                    // StartTrialMessage is not sent.
                    SettingsErrorCode Code = UserSettings.Load(SqlUtil.SharedDatabase);
                    if (Code != SettingsErrorCode.Success)
                    {
                        Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info("Cannot access database"));
                        Log.Error("Cannot access database");
                        return;
                    }
                }

                UserSettings.Set(Username, Password);
                // Subscription state is rebuilt entirely from the values the service returned on
                // sign-in, replacing whatever Load read.
                UserSettings.SubscriptionSettings = new SubscriptionSettings()
                {
                    EligibleForTrial = Web.Service.EligibleForTrial,
                    PlusTrial = Web.Service.PlusTrial,
                    PlusExpiry = Web.Service.PlusExpiry,
                    PlusVersion = Web.Service.PlusVersion,
                    OutlookTrial = Web.Service.OutlookTrial,
                    OutlookExpiry = Web.Service.OutlookExpiry
                };

                if (Success)
                {
                    // A save failure is reported but does not stop StartTrialMessage from being
                    // sent.
                    SettingsErrorCode Code = UserSettings.Save(SqlUtil.SharedDatabase);
                    if (Code != SettingsErrorCode.Success)
                    {
                        Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info("Error saving settings"));
                        Log.Error("Error saving settings");
                    }
                }
                Messenger.NotifyColleagues(StartTrialMessage);
            }
            finally
            {
                // Clears the busy flag even when sign-in or database access throws.
                IsWorking = false;
            }
        }
        private void Buy() { 
            NetUtil.NavigateUrl(Env.UrlSubscribe);
        }
        /// <summary>
        /// Signs in again and reports the current subscription state as a message. Settings are
        /// saved only when the service returns no remaining-day count.
        /// </summary>
        private void Check() {
            if (Messenger == null) { return; }
            Messenger.NotifyColleagues(ClearExceptionMessage);
            IsWorking = true;
            try { 
                string DatabaseKey = Web.Service.DatabaseKeySet ? null : Env.DeviceId.ToString();
                bool Success = Web.Service.SignIn(UserSettings.Username, UserSettings.Password, DatabaseKey);
                
                // Trial eligibility is checked first and takes priority over a successful sign-in.
                // In that case settings are neither reloaded nor saved.
                if (Web.Service.EligibleForTrial)
                {
                    Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info("You're eligible to start the 30 Day Trial"));
                }
                else if (Success)
                {                 
                    UserSettings.Load(SqlUtil.SharedDatabase);
                    // Rebuilds the stored subscription state from the service, as StartTrial does.
                    UserSettings.SubscriptionSettings = new SubscriptionSettings()
                    {
                        EligibleForTrial = Web.Service.EligibleForTrial,
                        PlusTrial = Web.Service.PlusTrial,
                        PlusExpiry = Web.Service.PlusExpiry,
                        PlusVersion = Web.Service.PlusVersion,
                        OutlookTrial = Web.Service.OutlookTrial,
                        OutlookExpiry = Web.Service.OutlookExpiry
                    };
                    // The message depends on trial versus paid subscription and on whether days
                    // remain. For example, PlusTrial true with 5 days remaining gives the
                    // 5-days-left trial text, while 0 or fewer days gives the expired wording.
                    if (UserSettings.SubscriptionSettings != null && UserSettings.SubscriptionSettings.PlusDaysRemaining != null) 
                    {
                        if (UserSettings.SubscriptionSettings.PlusTrial)
                        {
                            if ((UserSettings.SubscriptionSettings.PlusDaysRemaining ?? 0) > 0)
                            {
                                Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info(string.Format("You have {0} day(s) left on your Free Trial. You do not currently have a Subscription. To purchase a Subscription, click the Buy Now button. If you have bought a Subscription, please allow up to 30 minutes for activation.", UserSettings.SubscriptionSettings.PlusDaysRemaining.ToString())));
                            }
                            else
                            {
                                Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info(string.Format("Your 30 Day Trial has expired. You do not currently have a Subscription. To purchase a Subscription, click the Buy Now button. If you have bought a Subscription, please allow up to 30 minutes for activation.", UserSettings.SubscriptionSettings.PlusDaysRemaining.ToString())));
                            }
                        }
                        else
                        {
                            if ((UserSettings.SubscriptionSettings.PlusDaysRemaining ?? 0) > 0)
                            {
                                Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info(string.Format("{0} day(s) left on your current Subscription. If you have just purchased a Subscription, please allow up to 30 minutes for activation.", UserSettings.SubscriptionSettings.PlusDaysRemaining.ToString())));
                            }
                            else
                            {
                                Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info(string.Format("Your current Subscription has expired. If you have just purchased a Subscription, please allow up to 30 minutes for activation.", UserSettings.SubscriptionSettings.PlusDaysRemaining.ToString())));
                            }
                        }
                    }
                    else {                        
                        // With no remaining-day count, the check records an activation time of
                        // now, marks it unacknowledged and saves. Acknowledge later sets the flag.
                        UserSettings.SubscriptionSettings.Activated = DateTime.Now;
                        UserSettings.SubscriptionSettings.ActivationAcknowledged = false;
                        UserSettings.Save(SqlUtil.SharedDatabase);
                    }
                }
                else
                {
                    // Reached when sign-in failed and no trial is available.
                    Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Info("Subscription check failed!"));
                }
                // Sent after every branch, including a failed check, so listeners can refresh.
                Messenger.NotifyColleagues(CheckSubscriptionMessage);
            } 
            finally {
                IsWorking = false;
            }
        }
        /// <summary>
        /// Reloads settings from the shared database, marks the activation as acknowledged and
        /// saves, but only when subscription settings exist.
        /// </summary>
        private void Acknowledge() {
            IsWorking = true;
            try { 
                UserSettings.Load(SqlUtil.SharedDatabase);
                if (UserSettings.SubscriptionSettings != null)
                {
                    UserSettings.SubscriptionSettings.ActivationAcknowledged = true;
                    UserSettings.Save(SqlUtil.SharedDatabase);
                }
            } 
            finally {
                IsWorking = false;
            }
        }
        private void Faq() { 
            NetUtil.NavigateUrl(Env.UrlSubscribeFaq);
        }
    }
}
