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
    /// Reports an ad click from one card to another to the web service, signing the request with a
    /// fresh cnonce and keeping the auth code the service returns.
    /// </summary>
    public class AdClickAction : CnonceAction
    {
        private RalsalioDatabase Database { get; set; }
        private Logger Log = LogManager.GetCurrentClassLogger();

        #region Constructor

        public AdClickAction(
            RalsalioDatabase Database)
        {
            this.Database = Database;
        }

        #endregion

        /// <summary>
        /// Returns without calling the service when no auth code can be obtained. The outcome is
        /// only logged; nothing is returned to the caller.
        /// </summary>
        public void Go(
            string CardFrom,
            string CardTo)
        {
            // Get basic credentials and see if we have an online session
            //
            System.Security.SecureString UserId = Util.ToSecureString(Env.DeviceId.ToString());
            System.Security.SecureString Token = null;
            // Without an active session the device id stands in as the user id and the token stays
            // null.
            if (Service.SessionActive)
            {
                UserId = Service.UserId;
                Token = Service.Token;
            }

            // Get an AuthCode - the very same Token used to authenticate all AdClicks
            // during this session - may be useful to prove business Audit integrity
            //
            if (!CheckAuthCode(UserId, Token))
                return;

            // Create or get a User cookie
            //
            System.Security.SecureString User = this.User(UserId, Token);

            // Call AdClick
            //
            System.Security.SecureString Cnonce = this.Cnonce();
            // The hash covers CardTo followed by CardFrom. The service call takes them in the
            // opposite order, so the concatenation order must not be swapped.
            System.Security.SecureString Hash = this.Hash(String.Format("{0}{1}", CardTo, CardFrom), Cnonce);

            // An empty user id is sent as "0" rather than as an empty string.
            String AuthCode = Service.AdClick(
                UserId == null || UserId.Length == 0 ? "0" : Util.ToUnsecureString(UserId),
                CardFrom,
                CardTo,
                Util.ToUnsecureString(Hash),
                Util.ToUnsecureString(Cnonce),
                Util.ToUnsecureString(User));
            // An empty reply is taken as a stale auth code. It is cleared and fetched again, then
            // the call is retried once with the same cnonce, signed with the new code.
            if (String.IsNullOrEmpty(AuthCode))
            {
                Log.Debug("Re-requesting auth code");
                CnonceAction.AuthCode = null;

                if (!CheckAuthCode(UserId, Token))
                    return;
                Hash = this.Hash(String.Format("{0}{1}", CardTo, CardFrom), Cnonce);

                AuthCode = Service.AdClick(
                UserId == null || UserId.Length == 0 ? "0" : Util.ToUnsecureString(UserId),
                CardFrom,
                CardTo,
                Util.ToUnsecureString(Hash),
                Util.ToUnsecureString(Cnonce),
                Util.ToUnsecureString(User));
            }

            // The shared auth code is replaced only on a non-empty reply, so a failed retry leaves
            // it null.
            if (!String.IsNullOrEmpty(AuthCode))
            {
                CnonceAction.AuthCode = Util.ToSecureString(AuthCode);
            }

            Log.Info(String.Format("AdClick from {0} to {1} {2}", CardFrom, CardTo, CnonceAction.AuthCode == null ? "failed" : "succeeded"));
        }
    }
}
