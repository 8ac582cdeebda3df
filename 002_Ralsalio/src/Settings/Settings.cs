/*
 * Holds application defaults set in the constructor: a fixed domain and, as the root folder, the
 * current user's Personal (Documents) folder.
 */
using System;
using System.Security;

namespace Ralsalio.Settings
{
    public class Settings
    {
        public string RalsalioDomain { get; set; }
        public string RalsalioFolderRoot { get; set; }

        public struct ZenDesk
        {
            public SecureString ZendeskApiKey { get; set; }
        }

        public Settings()
        {
            Initialise();
        }

        private void Initialise()
        {
            RalsalioDomain = "domain.example";
            RalsalioFolderRoot = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
    }
}
