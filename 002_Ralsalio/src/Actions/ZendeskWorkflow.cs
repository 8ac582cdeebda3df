/*
 * Gets Zendesk configuration from the web service, keeps the user name and email from the stored
 * settings, and loads the result into the RalsalioZendesk client. It then has the client fetch
 * fields and group ids, and stores the settings in UserSettings. IsZendeskReady can report true
 * only after UserSettings holds ZendeskSettings with credentials set, which PrepareZendesk is what
 * provides. Reading IsZendeskReady is not free of side effects: each time it passes its checks, it
 * resets the client with the stored settings. IsZendeskOnline never returns false; it throws
 * instead.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ralsalio.Settings;
using Ralsalio.Sql;
using Ralsalio.Feedback;
using Ralsalio.Web;

namespace Ralsalio.Actions {
    public class ZendeskWorkflow {
        /// <summary>
        /// Returns false when there are no settings or no credentials. Otherwise it first resets
        /// the client, if one is present, with the stored settings.
        /// </summary>
        public bool IsZendeskReady {
            get {
                if( UserSettings.ZendeskSettings == null ) {
                    return false;
                }
                
                if( !UserSettings.ZendeskSettings.CredentialsSet ) {
                    return false;
                }
                
                if( Zendesk != null ) {
                    Zendesk.Reset( UserSettings.ZendeskSettings );
                }
                
                return true;
            } // get
        } // IsZendeskReady()
        
        private RalsalioDatabase Database;
        private RalsalioZendesk Zendesk;
        
        public ZendeskWorkflow( RalsalioDatabase Database, RalsalioZendesk Zendesk ) {
            this.Database = Database;
            this.Zendesk = Zendesk;
        }
        
        /// <summary>
        /// Signals failure by throwing: InvalidOperationException when there are no settings,
        /// InternetConnectionException when offline.
        /// </summary>
        public bool IsZendeskOnline() {
            if( UserSettings.ZendeskSettings == null ) {
                throw new InvalidOperationException( "ZendeskSettings is null" );
            }
            
            if( !NetUtil.IsConnectedToInternet ) {
                throw new InternetConnectionException( "No Internet connection" );
            }
            
            return true;
        } // IsZendeskOnline()
        
        /// <exception cref="InvalidOperationException">Something is not properly initialized</exception>
        /// <exception cref="InternetConnectionException">No data connection</exception>
        /// <exception cref="ZendeskException">Exception from Zendesk API</exception>
        public bool PrepareZendesk() {
            if( Database == null ) {
                throw new InvalidOperationException( "Database is null" );
            }
            
            if( Zendesk == null ) {
                throw new InvalidOperationException( "Zendesk is null" );
            }
            
            if( !NetUtil.IsConnectedToInternet ) {
                throw new InternetConnectionException( "Cannot connect to the Internet" );
            }
            
            // The stored settings are loaded first, so the user name and email copied below come
            // from the database.
            UserSettings.Load( Database );
            
            string JsonString = Service.Zendesk();
            // The downloaded JSON is parsed into a JObject and wrapped in a new settings object,
            // which replaces the stored one below.
            ZendeskSettings Settings = new ZendeskSettings( JsonConvert.DeserializeObject<JObject>( JsonString ) );
            
            // Carries the user's name and email over from the previous settings. Without this,
            // every refresh would drop them.
            if( UserSettings.ZendeskSettings != null ) {
                Settings.UserName = UserSettings.ZendeskSettings.UserName;
                Settings.UserEmail = UserSettings.ZendeskSettings.UserEmail;
            }
            
            // The client is reset before GetFields and GetGroupIds, so both calls use the new
            // settings.
            Zendesk.Reset( Settings );
            Zendesk.GetFields();
            Zendesk.GetGroupIds();
            
            // Settings are stored and saved only after both client calls return. If either throws,
            // the database keeps its previous settings.
            UserSettings.ZendeskSettings = Settings;
            UserSettings.Save( Database );

            // Checks the settings just saved and resets the client once more. It throws when the
            // downloaded settings lack credentials.
            if( !IsZendeskReady ) {
                throw new ZendeskException( "Settings did not load correctly" );
            }
            
            return true;
        } // PrepareZendesk()
    } // ZendeskWorkflow{}
} // Namespace
