/*
 * Prepares database-backed services: certificates are fetched on every run, and the Zendesk
 * settings are checked at most once per interval. Create stores the interval in milliseconds as a
 * string; LoadData parses it, falls back to 24 hours, and fills the database path and key from Env
 * and the web service. Arm loads the user settings from the database and builds the Zendesk client
 * from them, so Execute depends on Arm having run. The time of the last Zendesk check is held in a
 * static field, so the interval holds across every instance of the job.
 */
using System;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Description;

using Quartz;

using NLog;

using Ralsalio.Actions;
using Ralsalio.Feedback;
using Ralsalio.Settings;
using Ralsalio.Sql;
using Ralsalio.Web;

namespace Ralsalio.BranoVia.Scheduler.Jobs.Web
{
    public class PreparePlus : Base
    {
        private Logger Log = LogManager.GetCurrentClassLogger();

        private string DatabasePath = "";
        private SecureString DatabaseKey;
        private Sql.RalsalioDatabase Database;

        // This is static and shared between all instances of this class to limit running Zendesk test times
        public static DateTime? ZendeskTimestamp = null;
        private TimeSpan? ZendeskInterval = null;
        private RalsalioZendesk Zendesk;

        public static JobDetail Create( string Name, string Group, string DatabasePath, SecureString DatabaseKey, int ZendeskInterval )
        {
            var retValue = new JobDetail(Name, Group, typeof(PreparePlus));

            var data = new JobDataMap();
            data["DatabasePath"] = DatabasePath;
            data["DatabaseKey"] = DatabaseKey;
            // Stored as text and parsed back in LoadData; the value is in milliseconds, so 3600000
            // means one hour.
            data["ZendeskInterval"] = ZendeskInterval.ToString();

            retValue.JobDataMap = data;

            return retValue;
        }

        public override void LoadData(JobExecutionContext Context)
        {
            this.SessionRequired = false;

            var data = Context.MergedJobDataMap;

            this.DatabasePath = data.GetString("DatabasePath");
            this.DatabaseKey = data.Get("DatabaseKey") as SecureString;
            
            int value;
            // A missing or non-numeric value leaves ZendeskInterval null, and the 24-hour default
            // below then applies.
            if (int.TryParse(data.GetString("ZendeskInterval"), out value))
            {
                this.ZendeskInterval = TimeSpan.FromMilliseconds( value );
            }


            if (String.IsNullOrEmpty(this.DatabasePath))
            {
                this.DatabasePath = Env.RalsalioDatabasePath;
            }

            if (this.DatabaseKey == null)
            {
                this.DatabaseKey = Ralsalio.Web.Service.DatabaseKey;
            }

            if (!this.ZendeskInterval.HasValue)
            {
                this.ZendeskInterval = TimeSpan.FromHours(24.0); // 24 hours
            }
        }

        public override void SaveData(JobExecutionContext Context)
        {
            var data = Context.JobDetail.JobDataMap;
            data["Errors"] = this.Errors;
            data["LastException"] = this.LastException;
        }

        public override bool Arm()
        {
            if (this.DatabasePath == null) return false;
            if (this.DatabasePath == "") return false;

            this.Database = new Sql.RalsalioDatabase(this.DatabasePath, this.DatabaseKey);
            if (this.Database == null) return false;

            // UserSettings is loaded from this database before the Zendesk client is created from
            // its ZendeskSettings.
            UserSettings.Load(this.Database);

            this.Zendesk = new RalsalioZendesk(UserSettings.ZendeskSettings);

            return base.Arm();
        }

        public override void Disarm()
        {
            this.Zendesk = null;

            if (Database != null)
            {
                this.Database.Dispose();
                this.Database = null;
            }
        }

        public override void Execute(JobExecutionContext Context)
        {
            if (!this.Initialise(Context)) return;

            GetCertificatesAction CertificatesAction = null;
            ZendeskWorkflow ZendeskWorkflow = null;

            try
            {
                // Certificates
                Log.Debug("Checking certificates");
                CertificatesAction = new GetCertificatesAction(this.Database);
                // Runs on every execution, independent of the Zendesk interval.
                CertificatesAction.GetCertificates();


                // Zendesk
                if (PreparePlus.ZendeskTimestamp == null || ((DateTime.Now - PreparePlus.ZendeskTimestamp.Value) > this.ZendeskInterval))
                {
                    Log.Debug("Checking Zendesk settings");
                    ZendeskWorkflow = new ZendeskWorkflow(this.Database, this.Zendesk);
                    ZendeskWorkflow.PrepareZendesk();

                    if (!ZendeskWorkflow.IsZendeskReady)
                    {
                        Log.Debug("Zendesk settings missing!");
                    }

                    // Set even when the settings are missing, so a failed readiness check waits a
                    // full interval. If PrepareZendesk throws, this line is not reached and the
                    // next run tries again.
                    PreparePlus.ZendeskTimestamp = DateTime.Now;
                }
            }
            catch (System.Exception ex)
            {
                this.SetLastException(ex);
                Log.ErrorException(ex.Message, ex);
            }
            finally
            {
                this.SaveData(Context);
                this.Disarm();
            }

            base.Execute(Context);
        }
    }
}
