using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Security;

using Quartz;
using Newtonsoft.Json.Linq;

using NLog;

using Ralsalio.BranoVia.Scheduler.Jobs.Web;
using Ralsalio.BranoVia.Scheduler.Jobs;
using Ralsalio.Web;
using Ralsalio.Web.Items;
using Ralsalio.Ipc;
using Ralsalio.Sql;
using Ralsalio.Card;
using Ralsalio.BranoVia.Properties;

using Action = Ralsalio.Web.Items.Action;

namespace Ralsalio.BranoVia.Scheduler.Jobs.Web
{
    /// <summary>
    /// Scheduled job that asks the web service for every updated card since 1970, compares each
    /// with the stored download, and queues a "Grab" job per card that needs one.
    /// </summary>
    public class UpdateList : Base, IStatefulJob
    {
        private Logger Log = LogManager.GetCurrentClassLogger();        // Logger
        private string DatabasePath = "";                               // Download database path
        private IList<Reference> References;                            // References onces we have a list
        private SecureString DatabaseKey;                               // Key to open database
        private bool? QueueChildren = null;                             // Put downloads on queue or mark them for download
        private RalsalioDatabase Database;                             // Database

        /// <summary>
        /// Builds the job detail; null or empty arguments are allowed here because LoadData
        /// substitutes defaults when the job runs.
        /// </summary>
        public static JobDetail Create(string Name, string Group, string DatabasePath, SecureString DatabaseKey, bool? QueueChildren)
        {
            // Create job
            JobDetail Job = new JobDetail(Name, Group, typeof(UpdateList));

            // Set data map
            JobDataMap Data = new JobDataMap();
            Data["DatabasePath"] = DatabasePath;
            Data["DatabaseKey"] = DatabaseKey;
            Data["QueueChildren"] = QueueChildren;
            Job.JobDataMap = Data;

            // Return job
            return Job;
        }

        /// <summary>
        /// Reads the merged data map, so trigger data can override job data; empty path, null key
        /// and null queue flag fall back to environment and service defaults.
        /// </summary>
        public override void LoadData(JobExecutionContext Context)
        {
            // Set references
            JobDataMap Data = Context.MergedJobDataMap;
            DatabasePath = Data.GetString("DatabasePath");
            DatabaseKey = (SecureString)Data.Get("DatabaseKey");
            QueueChildren = (bool?)Data.Get("QueueChildren");

            // Set defaults
            if (string.IsNullOrEmpty(DatabasePath))
            {
                DatabasePath = Env.RalsalioDatabasePath;
            }

            if (DatabaseKey == null)
            {
                DatabaseKey = Ralsalio.Web.Service.DatabaseKey;
            }

            if (!QueueChildren.HasValue)
            {
                // With no flag given, updates are queued rather than only marked.
                QueueChildren = true;
            }
        }

        /// <summary>
        /// Writes to the job detail map, not the merged map, so error state survives to the next
        /// run of this stateful job.
        /// </summary>
        public override void SaveData(JobExecutionContext Context)
        {
            JobDataMap Data = Context.JobDetail.JobDataMap;
            Data["Errors"] = Errors;
            Data["LastException"] = LastException;
        }

        public override bool Arm()
        {
            // Log in
            bool LoggedIn = LogIn();

            // Tell RalsalioPlus we're logged in
            PlusClient Client = new PlusClient(Env.RalsalioPlusPath, global::Ralsalio.BranoVia.Properties.Settings.Default.Plus_ServiceName, 
                                               System.Diagnostics.Process.GetCurrentProcess().SessionId);
            // The service is told the login result before the early return, so it hears about
            // failed logins too.
            Client.LoggedIn(LoggedIn, !LoggedIn);

            // If not logged in can't go any furthur
            if (!LoggedIn)
            {
                return false;
            }

            // Check 
            if (DatabasePath == null) { return false; }
            if (DatabasePath == "") { return false; }

            // Open database
            Database = new RalsalioDatabase(DatabasePath, DatabaseKey);
            // A constructor never yields null, so this check cannot fail; a failed open surfaces
            // as an exception instead.
            if (Database == null) { return false; }

            return base.Arm();
        }

        public override void Disarm()
        {
            // Close database
            if (Database != null)
            {
                Database.Dispose();
                Database = null;
            }
        }

        protected override bool Initialise(JobExecutionContext Context)
        {
            return base.Initialise(Context);
        }

        /// <summary>
        /// True while any "Grab" job in this job's group is still scheduled; a lookup failure is
        /// recorded and treated as nothing pending.
        /// </summary>
        private bool DownloadsPending(JobExecutionContext Context)
        {
            try
            {
                if (App.Scheduler.JobCount("Grab", Context.JobDetail.Group) > 0)
                {
                    return true;
                }
            } catch (Exception Ex)
            {
                SetLastException(Ex);
                Log.ErrorException(Ex.Message, Ex);            // ERROR
                SaveData(Context);
            }

            // No downloads pending
            return false;
        }

        /// <summary>
        /// Every reference starts as DownloadPending and is set to Idle only when a stored card
        /// exists, parses, and matches version and expiry; an unreadable stored card leaves it
        /// pending.
        /// </summary>
        private void CheckDatabase()
        {
            // Check if already downloaded (use download queue)
            foreach (Reference Ref in References)
            {
                Ref.Action = Action.DownloadPending;
                using (Ralsalio.Sql.Adapter Row = Database.Downloads(Ref.ShortCode))
                {
                    if (Row.Reader != null && Row.Reader.Read())
                    {
                        // Load card
                        string CardPacket = SqlUtil.FieldString(Row.Reader["Json"]);
                        JObject CardData = JsonUtil.FirstJsonCard(CardPacket);
                        Ralsalio.Card.Base Stored = Ralsalio.Card.Base.JsonToCard(CardData);

                        // Check for errors
                        if (Stored == null)
                        {
                            // The stored card could not be parsed, so the reference stays pending
                            // and the card is downloaded again.
                            continue;
                        }

                        // Check version
                        if (Ref.CardVersion > Stored.CardVersion ||
                           (Ref.CardVersion == Stored.CardVersion && 
                            (Ref.CardExpiry.HasValue || Stored.Audit.Expiry.HasValue) && 
                            (int)(Ref.CardExpiry.GetValueOrDefault() - Stored.Audit.Expiry.GetValueOrDefault()).TotalDays != 0))
                        {
                            // A newer version, or the same version with expiries differing by at
                            // least a whole day (or set on one side only), keeps the download pending;
                            // for example, expiries 10 and 12 days out give a difference of 2 days.
                            continue;
                        }

                        // If we got here then no updates
                        Ref.Action = Action.Idle;
                    }
                }
            }
        }

        /// <summary>
        /// Counts references that are neither Idle, invalid nor archived, which is the same set
        /// ScheduleDownloads queues.
        /// </summary>
        private void LogStatistics()
        {
            // Log statistics
            int Count = 0;
            foreach (Reference Ref in References)
            {
                if (Ref.Action != Action.Idle && Ref.Action != Action.DownloadInvalid && !Ref.Archive)
                {
                    Count++;
                }
            }

            if (Count > 0)
            {
                Log.Info(string.Format("{0} update(s) ready for download", Count.ToString()));
            }
            else 
            {
                Log.Info("No updates available"); 
            }
        }

        private void ScheduleDownloads(JobExecutionContext Context)
        {
            // Schedule jobs
            foreach (Reference Ref in References)
            {
                // Archived references are never queued, whatever their action.
                if (Ref.Action != Action.Idle && Ref.Archive == false)
                {
                    if (Ref.Action == Action.DownloadInvalid)
                    {
                        Log.Warn(string.Format("Cannot update {0} - invalid card", Ref.ShortCode));
                    }
                    else
                    {
                        // Schedule a job to do the actual download
                        Dictionary<string, object> JobData = new 
                            Dictionary<string, object>()
                            {
                                { "ShortCode", Ref.ShortCode },
                                { "Action", Ref.Action }
                            };

                        // Schedule it
                        QueueJob(Context, "Grab", "Internet", string.Format("Grab-{0}-Trigger", Ref.ShortCode),
                                 Context.JobDetail.Group, JobData);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one check cycle; the finally block always saves state and closes the database, even
        /// when the check throws.
        /// </summary>
        public override void Execute(JobExecutionContext Context)
        {
            // Initialise and check we're good to go
            if (!Initialise(Context)) { return; }

            // Execute
            try
            {
                // If we have downloads left to do then stop here
                if (QueueChildren == true && DownloadsPending(Context)) { return; }

                // Log we've started an update check
                Log.Info("Checking for card updates (for all time)");

                // Check with our web service provider about updated cards
                References = Ralsalio.Web.Service.UpdatedList(DateTime.Parse("1970-01-01"));

                // Check if already downloaded (use download queue)
                CheckDatabase();

                // Log statistics
                LogStatistics();

                // Schedule downloads
                if (QueueChildren == true)
                {
                    // Each Grab job gets a trigger named after its short code, one per card per
                    // cycle.
                    ScheduleDownloads(Context);
                }
            }
            catch (Exception Ex)
            {
                SetLastException(Ex);

                Log.ErrorException(Ex.Message, Ex);            // ERROR
            }
            finally
            {
                // In any case save our data
                SaveData(Context);
                // Disarm runs before base.Execute, so the database is closed by the time the job
                // is completed.
                Disarm();
            }

            // Complete job
            base.Execute(Context);
        }
    }
}
