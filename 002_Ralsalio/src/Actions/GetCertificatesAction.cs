/*
 * Loads the user settings from the database and fetches a list of public keys from the web
 * service. It registers each key in the settings, then writes the settings back. The load comes
 * before the registrations and the save after them, so every key is added within one load/save
 * cycle.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ralsalio.Card;
using Ralsalio.Feedback;
using Ralsalio.Settings;
using Ralsalio.Sql;
using Ralsalio.Web;

namespace Ralsalio.Actions {
    public class GetCertificatesAction {
        private RalsalioDatabase Database { get; set; }
        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        
        public GetCertificatesAction( RalsalioDatabase Database ) : base() {
            this.Database = Database;
        }
        
        public void GetCertificates() {
            UserSettings.Load( Database );
            
            IList<PublicKey> Certificates = Ralsalio.Web.Service.GetCert();
            if( Certificates != null
             && Certificates.Count > 0 ) {
                foreach( PublicKey KeySettings in Certificates ) {
                    UserSettings.RegisterPublicKey( KeySettings );
                }
            }
            
            // This save also runs when the service returns null or no keys, so the loaded settings
            // are written back with nothing added.
            UserSettings.Save( Database );
        }
    } // GetCertificatesAction{}
} // Namespace
