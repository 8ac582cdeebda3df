namespace Ralsalio.Actions
{
    using System;
    using System.Data.Common;
    using NLog;
    using Newtonsoft.Json.Linq;
    using Ralsalio.Card;
    using Ralsalio.Card.Items;
    using Ralsalio.Sql;
    using Ralsalio.Web;
    using Util = Ralsalio.Util;

    /// <summary>
    /// Runs a showcase search for a category with the same signed cnonce request and single retry
    /// as AdClickAction.
    /// </summary>
    public class ShowcaseAction : CnonceAction
    {
        private RalsalioDatabase Database { get; set; }
        private Logger Log = LogManager.GetCurrentClassLogger();

        #region Constructor

        public ShowcaseAction(
            RalsalioDatabase Database)
        {
            this.Database = Database;
        }

        #endregion

        /// <summary>
        /// Returns null when no auth code can be obtained. After a retry it returns whatever the
        /// service sent, even when the auth code is still empty.
        /// </summary>
        public string Search(
            string Category)
        {
            // Get basic credentials and see if we have an online session
            //
            System.Security.SecureString UserId = Util.ToSecureString(Env.DeviceId.ToString());
            System.Security.SecureString Token = null;
            if (Service.SessionActive)
            {
                UserId = Service.UserId;
                Token = Service.Token;
            }

            // Get an AuthCode - the very same Token used to authenticate all AdClicks
            // during this session - may be useful to prove business Audit integrity
            //
            if (!CheckAuthCode(UserId, Token))
                return null;

            // Create or get a User cookie
            //
            System.Security.SecureString User = this.User(UserId, Token);

            // Call Showcase
            //
            System.Security.SecureString Cnonce = this.Cnonce();
            // Only the category is hashed, since it is the only request value besides the cnonce
            // and user cookie.
            System.Security.SecureString Hash = this.Hash(Category, Cnonce);
            String AuthCode = null;

            String Showcase = Service.Showcase(
                Category,
                Util.ToUnsecureString(Hash),
                Util.ToUnsecureString(Cnonce),
                Util.ToUnsecureString(User),
                out AuthCode);
            // The service hands the auth code back through an out parameter. An empty one clears
            // the shared code and triggers one retry with the same cnonce, signed with the new code.
            if (String.IsNullOrEmpty(AuthCode))
            {
                Log.Debug("Re-requesting auth code");
                CnonceAction.AuthCode = null;

                if (!CheckAuthCode(UserId, Token))
                    return null;
                Hash = this.Hash(Category, Cnonce);

                Showcase = Service.Showcase(
                    Category,
                    Util.ToUnsecureString(Hash),
                    Util.ToUnsecureString(Cnonce),
                    Util.ToUnsecureString(User),
                    out AuthCode);
            }

            // Only a non-empty auth code replaces the shared one.
            if (!String.IsNullOrEmpty(AuthCode))
            {
                CnonceAction.AuthCode = Util.ToSecureString(AuthCode);
            }

            Log.Info(String.Format("Business Showcase search {0}", CnonceAction.AuthCode == null ? "failed" : "succeeded"));

            return Showcase;
        }
    }
}
