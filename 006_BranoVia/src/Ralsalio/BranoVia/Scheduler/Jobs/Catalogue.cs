/*
 * Catalogues scanned cards into the database through three scan indexes (downloads, attachments
 * and contacts) as a Quartz stateful job. Create packs folder paths, database path and key into
 * the job data map, and LoadData reads them back, falling back to Env defaults and picking up scan
 * state left by an earlier run. Arm opens the indexes and database, and Disarm closes them.
 * Execute drives a CatalogueAction over these resources, then in its finally block copies the
 * action's remaining state into fields, saves it through SaveData and disarms. Because the job is
 * an IStatefulJob, what SaveData writes to the job's own map is stored again for the next run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Security;

using Quartz;

using NLog;

using Ralsalio.BranoVia.Scheduler.Jobs;                                        
using Ralsalio.Sql;
using Ralsalio.Actions;
using Ralsalio.Actions.Items;
using Ralsalio.Web;
using Ralsalio.Ipc;

namespace Ralsalio.BranoVia.Scheduler.Jobs
{
    /// <summary>
    /// Fields hold one run's settings and resources; Sources, CurrentSource and Items are the scan
    /// state that passes between runs through SaveData and LoadData.
    /// </summary>
    public class Catalogue : Ralsalio.Scheduler.Jobs.Base, Ralsalio.Scheduler.Jobs.IJob, IStatefulJob
    {
        private Logger Log = LogManager.GetCurrentClassLogger();        // Logger
        private string DownloadsIndexFolder = "";                       // Downloads index folder
        private string ContactsIndexFolder = "";                        // Contacts index folder
        private string AttachmentsIndexFolder = "";                     // Attachments index folder
        private string DatabasePath = "";                               // Download database path
        private SecureString DatabaseKey;                               // Encryption key
        private ScanIndex DownloadsIndex;                               // UI search download box access
        private ScanIndex AttachmentsIndex;                             // UI search attachment box access
        private ScanIndex ContactsIndex;                                // UI search contact box access
        private RalsalioDatabase Database;
        private IList<string> Sources;                                  // List of sources to scan
        private string CurrentSource;                                   // Source being scanned
        /// <summary>
        /// Cards found so far across the whole source; handed to CatalogueAction and replaced by
        /// its Cards when the run ends.
        /// </summary>
        private IList<ScannedCard> Items;                               // Scan over the entire source (all items)

        public static JobDetail Create(string Name, string Group, string DownloadsIndexFolder, string AttachmentsIndexFolder, string ContactsIndexFolder, string DatabasePath, SecureString DatabaseKey)
        {
            // Create job
            JobDetail Job = new JobDetail(Name, Group, typeof(Catalogue));

            // Set data map
            JobDataMap Data = new JobDataMap();
            // These keys must match the names LoadData reads, or LoadData falls back to the Env
            // defaults.
            Data["DownloadsIndexFolder"] = DownloadsIndexFolder;
            Data["AttachmentsIndexFolder"] = AttachmentsIndexFolder;
            Data["ContactsIndexFolder"] = ContactsIndexFolder;
            Data["DatabasePath"] = DatabasePath;
            // The map stores the key as a plain object; LoadData casts it back to SecureString.
            Data["DatabaseKey"] = DatabaseKey;
            Job.JobDataMap = Data;

            // Return job
            return Job;
        }

        public override void LoadData(JobExecutionContext Context)
        {
            // Set references
            JobDataMap Data = Context.MergedJobDataMap;
            // MergedJobDataMap combines the trigger's data with the job's data, so a trigger can
            // override these settings.
            DownloadsIndexFolder = Data.GetString("DownloadsIndexFolder");
            AttachmentsIndexFolder = Data.GetString("AttachmentsIndexFolder");
            ContactsIndexFolder = Data.GetString("ContactsIndexFolder");
            DatabasePath = Data.GetString("DatabasePath");
            DatabaseKey = (SecureString)Data.Get("DatabaseKey");
            // The as casts yield null when the stored value is not a List, for example when no
            // earlier run saved one.
            Sources = Data["Sources"] as List<string>;
            CurrentSource = Data.GetString("CurrentSource");
            Items = Data["Items"] as List<ScannedCard>;

            // Set defaults
            if (string.IsNullOrEmpty(DownloadsIndexFolder))
            {
                // An empty or missing folder setting falls back to the Env default, so Arm's
                // checks fail only when that default is also empty.
                DownloadsIndexFolder = Env.DownloadsIndexFolder;
            }

            if (string.IsNullOrEmpty(AttachmentsIndexFolder))
            {
                AttachmentsIndexFolder = Env.AttachmentsIndexFolder;
            }

            if (string.IsNullOrEmpty(ContactsIndexFolder))
            {
                ContactsIndexFolder = Env.ContactsIndexFolder;
            }

            if (string.IsNullOrEmpty(DatabasePath))
            {
                DatabasePath = Env.RalsalioDatabasePath;
            }

            if (DatabaseKey == null)
            {
                // A missing key falls back to the web service's database key.
                DatabaseKey = Ralsalio.Web.Service.DatabaseKey;
            }
        }

        public override void SaveData(JobExecutionContext Context)
        {
            // Writes go to the JobDetail's own map rather than the merged one, so the stateful job
            // keeps them for its next run.
            JobDataMap Data = Context.JobDetail.JobDataMap;

            Data["Sources"] = Sources;
            Data["CurrentSource"] = CurrentSource;
            Data["Items"] = Items;
            Data["Errors"] = Errors;
            Data["LastException"] = LastException;
        }

        public override bool Arm()
        {
            // Check are good to go
            if (DownloadsIndexFolder == null) { return false; }
            // Each path must be non-empty before any index or the database is opened.
            if (DownloadsIndexFolder == "") { return false; }
            if (AttachmentsIndexFolder == null) { return false; }
            if (AttachmentsIndexFolder == "") { return false; }
            if (ContactsIndexFolder == null) { return false; }
            if (ContactsIndexFolder == "") { return false; }
            if (DatabasePath == null) { return false; }
            if (DatabasePath == "") { return false; }

            // Open scan indexes
            DownloadsIndex = new ScanIndex(Env.DownloadsSource);
            // Each index is built for its Env source and then opened on its folder; an exception
            // from Open leaves Arm.
            DownloadsIndex.Open(DownloadsIndexFolder);
            AttachmentsIndex = new ScanIndex(Env.AttachmentsSource);
            AttachmentsIndex.Open(AttachmentsIndexFolder);
            ContactsIndex = new ScanIndex(Env.ContactsSource);
            ContactsIndex.Open(ContactsIndexFolder);

            // Open database
            Database = new RalsalioDatabase(DatabasePath, DatabaseKey);
            // Reaching this line means the constructor returned, so Arm reports success.
            return Database != null;
        }

        public override void Disarm()
        {
            // Close database
            if (Database != null)
            {
                // Each resource is nulled after release, so Disarm can follow a partial Arm or run
                // twice without touching a disposed object.
                Database.Dispose();
                Database = null;
            }

            // Close indexes
            if (ContactsIndex != null)
            {
                // Indexes close in the reverse order to the one Arm opened them in.
                ContactsIndex.Close();
                ContactsIndex.Dispose();
                ContactsIndex = null;
            }

            if (AttachmentsIndex != null)
            {
                AttachmentsIndex.Close();
                AttachmentsIndex.Dispose();
                AttachmentsIndex = null;
            }

            if (DownloadsIndex != null)
            {
                DownloadsIndex.Close();
                DownloadsIndex.Dispose();
                DownloadsIndex = null;
            }
        }

        public override void Execute(JobExecutionContext Context)
        {
            // Don't allow queuing
            Queue = false;

            // Initialise and check we're good to go
            if (!Initialise(Context)) { return; }

            // Create catalogue action
            CatalogueAction Cat = null;

            // Loop for all scanned cards to check
            try
            {
                // Set errors to false
                SetErrors(false);

                // Perform action
                Cat = new CatalogueAction(Database, new List<ScanIndex>() {
                                                                            DownloadsIndex, 
                                                                            AttachmentsIndex, 
                                                                            ContactsIndex
                                                                          },
                                          Sources, Items);
                // Catalogue runs before Build, and both work on the same action instance.
                Cat.Catalogue();
                Cat.Build();
            }
            catch (Exception Ex)
            {
                // The exception is recorded for SaveData and swallowed, so the finally block and
                // base.Execute still run.
                SetLastException(Ex);

                Log.ErrorException(Ex.Message, Ex);            // ERROR
            }
            finally
            {
                // Save go back again
                if (Cat == null || Cat.Cards == null || Cat.Cards.Count == 0) { Items = null; } else { Items = Cat.Cards; }
                // Empty or missing results are stored as null; if CatalogueAction's constructor
                // threw, Cat stays null and all three state fields become null.
                if (Cat == null || Cat.Sources == null || Cat.Sources.Count() == 0) { CurrentSource = null; } else { CurrentSource = Cat.CurrentSource; }
                if (Cat == null || Cat.Sources == null || Cat.Sources.Count() == 0) { Sources = null; } else { Sources = Cat.Sources; }
                // State is saved before Disarm, and both run on success and on failure.
                SaveData(Context);
                Disarm();
            }

            // Complete job
            base.Execute(Context);
        }
    }
}
