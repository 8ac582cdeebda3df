using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Security;
using Newtonsoft.Json.Linq;
using NLog;
using Ralsalio.Sql;

namespace Ralsalio.Settings
{
    /// <summary>
    /// The signed-in user's settings, kept in the single row of the UserSettings table: the
    /// DPAPI-protected credentials and API key, the subscription and help-desk settings (stored as
    /// protected JSON), and the public keys that verify card signatures per schema version.
    /// Username and Password always hold the protected text, never the plain values.
    /// </summary>
    public static class UserSettings
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private static SecureString mUsername;
        private static SecureString mPassword;
        private static SubscriptionSettings mSubscriptionSettings;
        private static ZendeskSettings mZendeskSettings;
        private static Dictionary<string, PublicKey> mPublicKeys = new Dictionary<string, PublicKey>();

        public static event PropertyChangedEventHandler PropertyChanged;

        public static SecureString Username
        {
            get { return mUsername; }
            private set
            {
                mUsername = value;
                OnPropertyChanged("Username");
                OnPropertyChanged("CredentialsSet");
            }
        }

        public static SecureString Password
        {
            get { return mPassword; }
            private set
            {
                mPassword = value;
                OnPropertyChanged("Password");
                OnPropertyChanged("CredentialsSet");
            }
        }

        private static SecureString ApiKey { get; set; }

        /// <summary>
        /// True when no user name is stored, or the stored one is empty once unprotected.
        /// </summary>
        public static bool EmptyUsername
        {
            get { return Username == null || Util.Unprotect(Username).Length == 0; }
        }

        public static bool EmptyPassword
        {
            get { return Password == null || Util.Unprotect(Password).Length == 0; }
        }

        public static bool CredentialsSet
        {
            get { return !EmptyUsername && !EmptyPassword; }
        }

        public static SubscriptionSettings SubscriptionSettings
        {
            get { return mSubscriptionSettings; }
            set
            {
                mSubscriptionSettings = value;
                OnPropertyChanged("SubscriptionSettings");
            }
        }

        public static ZendeskSettings ZendeskSettings
        {
            get { return mZendeskSettings; }
            set
            {
                mZendeskSettings = value;
                OnPropertyChanged("ZendeskSettings");
            }
        }

        /// <summary>
        /// The help desk's request form once the help-desk settings are known, otherwise the
        /// product site's feedback page.
        /// </summary>
        public static string UrlFeedback
        {
            get { return ZendeskSettings == null ? Env.UrlFeedback : ZendeskSettings.UrlSubmitRequest; }
        }

        /// <summary>
        /// The registered key for a card schema version, or null when there is none.
        /// </summary>
        public static PublicKey PublicKey(string SchemaVersion)
        {
            PublicKey Key;
            if (SchemaVersion != null && mPublicKeys.TryGetValue(SchemaVersion, out Key))
            {
                return Key;
            }
            return null;
        }

        /// <summary>
        /// Adds the key, replacing any key already registered for its schema version. Save writes
        /// it to the database.
        /// </summary>
        public static void RegisterPublicKey(PublicKey PublicKey)
        {
            if (PublicKey == null) { throw new ArgumentNullException("PublicKey"); }

            mPublicKeys[PublicKey.SchemaVersion] = PublicKey;
        }

        /// <summary>
        /// Sets the (protected) credentials in memory only; Save stores them.
        /// </summary>
        public static void Set(SecureString Username, SecureString Password)
        {
            UserSettings.Username = Username;
            UserSettings.Password = Password;
        }

        public static void ClearPassword()
        {
            Password = new SecureString();
        }

        public static void ClearSubscription()
        {
            SubscriptionSettings = null;
        }

        /// <summary>
        /// Reads the settings row and all public keys, replacing what is held in memory.
        /// </summary>
        public static SettingsErrorCode Load(RalsalioDatabase Database)
        {
            if (Database == null) { throw new ArgumentNullException("Database"); }

            try
            {
                using (Adapter Adapter = Database.UserSettings())
                {
                    if (Adapter.Reader != null && Adapter.Reader.Read())
                    {
                        Username = SqlUtil.FieldSecureString(Adapter.Reader["Username"], new SecureString());
                        Password = SqlUtil.FieldSecureString(Adapter.Reader["Password"], new SecureString());
                        ApiKey = SqlUtil.FieldSecureString(Adapter.Reader["ApiKey"], new SecureString());

                        JObject Subscription = UnprotectJson(SqlUtil.FieldString(Adapter.Reader["Subscription"], null));
                        SubscriptionSettings = Subscription == null ? null : new SubscriptionSettings(Subscription);

                        JObject Zendesk = UnprotectJson(SqlUtil.FieldString(Adapter.Reader["Zendesk"], null));
                        ZendeskSettings = Zendesk == null ? null : new ZendeskSettings(Zendesk);
                    }
                }

                using (Adapter Adapter = Database.PublicKeys())
                {
                    mPublicKeys.Clear();
                    while (Adapter.Reader != null && Adapter.Reader.Read())
                    {
                        RegisterPublicKey(new PublicKey(SqlUtil.FieldString(Adapter.Reader["SchemaVersion"], null), Util.ToSecureString(SqlUtil.FieldString(Adapter.Reader["PublicKey"], ""))));
                    }
                }
            }
            catch (SQLiteException Exception)
            {
                Log.ErrorException("Cannot load user settings", Exception);
                return SettingsErrorCode.DatabaseError;
            }

            return SettingsErrorCode.Success;
        }

        /// <summary>
        /// Writes the settings row and every registered public key.
        /// </summary>
        public static SettingsErrorCode Save(RalsalioDatabase Database)
        {
            if (Database == null) { throw new ArgumentNullException("Database"); }

            try
            {
                using (Database.UserSettingsReplace(Username ?? new SecureString(), Password ?? new SecureString(), ApiKey ?? new SecureString(), SubscriptionSettings, ZendeskSettings)) { }

                foreach (PublicKey Key in mPublicKeys.Values)
                {
                    using (Database.PublicKeyReplace(Key)) { }
                }
            }
            catch (SQLiteException Exception)
            {
                Log.ErrorException("Cannot save user settings", Exception);
                return SettingsErrorCode.DatabaseError;
            }

            return SettingsErrorCode.Success;
        }

        /// <summary>
        /// Protected JSON column to object; null when the column is empty or cannot be unprotected
        /// by this user.
        /// </summary>
        private static JObject UnprotectJson(string Protected)
        {
            if (string.IsNullOrEmpty(Protected)) { return null; }

            string Json = Util.ToUnsecureString(Util.Unprotect(Protected));
            if (Json == "") { return null; }

            return JObject.Parse(Json);
        }

        private static void OnPropertyChanged(string Name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(null, new PropertyChangedEventArgs(Name));
            }
        }
    }
}
