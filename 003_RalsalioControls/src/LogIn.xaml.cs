using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsalio.Settings;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for LogIn.xaml: signs in to the web service with the typed credentials, keeps
    /// them (protected) in the user settings with the subscription the service reports, and closes the
    /// host dialog. A failure is shown through the host's Toast and the dialog stays open.
    /// </summary>
    public partial class LogIn : UserControl
    {
        // The commands this control raises, also reachable as LogIn.X for hosts that bind them so.
        public static readonly RoutedUICommand Toast = Commands.Toast;
        public static readonly RoutedUICommand Clear = Commands.Clear;
        public static readonly RoutedUICommand SignUp = Commands.SignUp;
        public static readonly RoutedUICommand Close = Commands.Close;

        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True once the sign-in succeeded.
        /// </summary>
        public bool Success { get; set; } = false;

        /// <summary>
        /// True when the user signed in under another name than the stored one.
        /// </summary>
        public bool UsernameChanged { get; set; } = false;

        public LogIn()
        {
            InitializeComponent();
            if (!WpfUtil.IsInDesignMode)
            {
                // The design surface keeps its background; at runtime the host shows through.
                Background = null;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (WpfUtil.IsInDesignMode)
                return;

            // The stored user name is offered again.
            UserSettings.Load(SqlUtil.SharedDatabase);
            if (UserSettings.Username != null)
                Username.Text = Util.Unprotect(UserSettings.Username).ToUnsecureString();

            if (string.IsNullOrEmpty(Username.Text))
                Username.Focus();
            else
                Password.Focus();
        }

        private void Go_Click(object sender, RoutedEventArgs e)
        {
            Commands.Clear.Execute(null, this);

            if (string.IsNullOrWhiteSpace(Username.Text) || Password.SecurePassword.Length == 0)
            {
                Commands.Toast.Execute("Please enter your username and password", this);
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            WpfUtil.DoEvents();
            try
            {
                UserSettings.Load(SqlUtil.SharedDatabase);
                string previous = UserSettings.Username == null ? "" : Util.Unprotect(UserSettings.Username).ToUnsecureString();

                // The settings keep the credentials protected, as the service expects them.
                UserSettings.Set(Username.Text.Trim().ToSecureString().Protect(), Password.SecurePassword.Protect());

                // The device id is sent as the database key only until the service reports a key as
                // set.
                string DatabaseKey = Web.Service.DatabaseKeySet ? null : Env.DeviceId.ToString();
                bool signedIn = Web.Service.SignIn(UserSettings.Username, UserSettings.Password, DatabaseKey);
                if (!signedIn)
                {
                    // The stored credentials stay as they were.
                    UserSettings.Load(SqlUtil.SharedDatabase);
                    Commands.Toast.Execute("Log in failed - please check your username and password", this);
                    return;
                }

                UserSettings.SubscriptionSettings = new SubscriptionSettings()
                {
                    EligibleForTrial = Web.Service.EligibleForTrial,
                    PlusTrial = Web.Service.PlusTrial,
                    PlusExpiry = Web.Service.PlusExpiry,
                    PlusVersion = Web.Service.PlusVersion,
                    OutlookTrial = Web.Service.OutlookTrial,
                    OutlookExpiry = Web.Service.OutlookExpiry
                };

                if (UserSettings.Save(SqlUtil.SharedDatabase) != SettingsErrorCode.Success)
                {
                    Log.Error("Error saving settings");
                    Commands.Toast.Execute("Logged in, but the settings could not be saved", this);
                    return;
                }

                UsernameChanged = previous != Username.Text.Trim();
                Success = true;
            }
            catch (Web.InternetConnectionException Bummer)
            {
                Log.Warn("Log in failed", Bummer);
                Commands.Toast.Execute("No Internet Connection", this);
                return;
            }
            catch (Web.ServerOfflineException Bummer)
            {
                Log.Warn("Log in failed", Bummer);
                Commands.Toast.Execute("The server is unavailable - please try again later", this);
                return;
            }
            catch (WebException Bummer)
            {
                Log.Warn("Log in failed", Bummer);
                Commands.Toast.Execute(Bummer.Message, this);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            Commands.Close.Execute(null, this);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Success = false;
            Commands.Close.Execute(null, this);
        }
    }
}
