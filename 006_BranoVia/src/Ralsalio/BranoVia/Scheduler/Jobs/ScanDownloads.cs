/*
 * Indexes downloaded items against the images folder and, when the scan adds or removes entries,
 * queues a DeleteImages job with those changes. The job is stateful: a list of pending Downloads
 * is read from the JobDataMap at the start of a run and handed to ScanDownloadsAction. Whatever
 * that action still holds afterwards is written back for the next run. Create builds the
 * JobDetail, LoadData fills empty settings from Env, and Arm opens the downloads index and the
 * database. Execute wraps the scan in an index transaction, and its finally block then runs
 * SaveData and Disarm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

using Quartz;
using NLog;

using Ralsalio.Actions.Items;
using Ralsalio.Scheduler.Jobs;

namespace Ralsalio.BranoVia.Scheduler.Jobs
{
    public class ScanDownloads : Base, IStatefulJob
    {
        private Logger Log = LogManager.GetCurrentClassLogger();

        private string DatabasePath = "";
        private SecureString DatabaseKey;
        private string ImagesFolder = "";
        private Ralsalio.Sql.RalsalioDatabase Database;
        private ScanIndex DownloadsIndex;
        private string DownloadsIndexFolder = "";

        /// <summary>
        /// Pending downloads carried between runs; null means nothing is left over.
        /// </summary>
        public IList<Download> Downloads { get; set; }

        public static JobDetail Create(string Name, string Group, string DatabasePath, SecureString DatabaseKey, string ImagesFolder, string DownloadsIndexFolder)
        {
            var retValue = new JobDetail(Name, Group, typeof(ScanDownloads));

            var data = new JobDataMap();
            data["DatabasePath"] = DatabasePath;
            data["DatabaseKey"] = DatabaseKey;
            data["ImagesFolder"] = ImagesFolder;
            data["DownloadsIndexFolder"] = DownloadsIndexFolder;
            retValue.JobDataMap = data;

            return retValue;
        }

        public override void LoadData(JobExecutionContext Context)
        {
            var data = Context.MergedJobDataMap;

            this.DatabasePath = data.GetString("DatabasePath");
            this.DatabaseKey = data.Get("DatabaseKey") as SecureString;
            this.ImagesFolder = data.GetString("ImagesFolder");
            this.DownloadsIndexFolder = data.GetString("DownloadsIndexFolder");

            // Null whenever the stored value is not a List<Download>, including after a run that
            // saved null.
            this.Downloads = data["Downloads"] as List<Download>;

            if (String.IsNullOrEmpty(this.DatabasePath))
            {
                this.DatabasePath = Env.RalsalioDatabasePath;
            }

            if (this.DatabaseKey == null)
            {
                this.DatabaseKey = Ralsalio.Web.Service.DatabaseKey;
            }

            if (String.IsNullOrEmpty(this.ImagesFolder))
            {
                this.ImagesFolder = Env.ImagesFolder;
            }

            if (String.IsNullOrEmpty(this.DownloadsIndexFolder))
            {
                this.DownloadsIndexFolder = Env.DownloadsIndexFolder;
            }
        }

        public override void SaveData(JobExecutionContext Context)
        {
            var data = Context.JobDetail.JobDataMap;
            data["Downloads"] = this.Downloads;
            data["Errors"] = this.Errors;
            data["LastException"] = this.LastException;
        }

        public override bool Arm()
        {
            if (this.DatabasePath == null) return false;
            if (this.DatabasePath == "") return false;

            if (this.DownloadsIndexFolder == null) return false;
            if (this.DownloadsIndexFolder == "") return false;

            // The index is bound to Env.DownloadsSource and opened from the folder checked above.
            this.DownloadsIndex = new ScanIndex(Env.DownloadsSource);
            this.DownloadsIndex.Open(this.DownloadsIndexFolder);

            this.Database = new Sql.RalsalioDatabase(this.DatabasePath, this.DatabaseKey);
            if (this.Database == null) return false;

            return true;
        }

        public override void Disarm()
        {
            if (this.DownloadsIndex != null)
            {
                this.DownloadsIndex.Close();
                this.DownloadsIndex.Dispose();
                this.DownloadsIndex = null;
            }

            if (this.Database != null)
            {
                this.Database.Dispose();
                this.Database = null;
            }

            this.Downloads = null;
        }

        public override void Execute(JobExecutionContext Context)
        {
            // Ignore the 'queued' flag
            this.Queue = false;

            if (!this.Initialise(Context)) return;

            // Declared outside the try so the finally block can read its Downloads; it stays null
            // if the failure happens before the action is built.
            Actions.ScanDownloadsAction Action = null;

            try
            {
                this.SetErrors(false);

                Action = new Actions.ScanDownloadsAction(this.Database, this.DownloadsIndex, this.Downloads);

                this.DownloadsIndex.BeginTransaction();

                Action.Index(this.ImagesFolder, new string[] { "Source", "Reference", "ShortCode", "CardId" });

                // Committed before DeleteImages is queued: that job runs at once and keeps the
                // images of every card the index still holds.
                this.DownloadsIndex.Optimise(true);
                this.DownloadsIndex.CommitTransaction();
                // A scan with no additions and no deletions queues nothing.
                if (Action.Added.Count > 0 || Action.Deleted.Count > 0)
                {
                    var data = new Dictionary<string, object>();
                    data["ImagesFolder"] = this.ImagesFolder;
                    data["AddedDownloads"] = Action.Added;
                    data["DeletedDownloads"] = Action.Deleted;

                    // The DeleteImages job in the Ralsalio group is started through a trigger
                    // named DeleteImages-Downloads-Trigger in this job's own group, with the
                    // images folder and both change lists as its data.
                    base.QueueJob(Context, "DeleteImages", "Ralsalio", "DeleteImages-Downloads-Trigger", Context.JobDetail.Group, data);
                }
            }
            catch (System.Exception ex)
            {
                this.SetLastException(ex);
                Log.ErrorException(ex.Message, ex);
            }
            finally
            {
                // True here only when the try block failed between BeginTransaction and
                // CommitTransaction; the partial index work is then optimised and committed rather
                // than rolled back.
                if (this.DownloadsIndex.InTransaction)
                {
                    this.DownloadsIndex.Optimise(true);
                    this.DownloadsIndex.CommitTransaction();
                }

                // An empty list is saved as null, the same value as when no action was built.
                // Example: an action left holding 3 downloads saves all 3, while one holding 0
                // saves null.
                if (Action == null || Action.Downloads == null || Action.Downloads.Count() == 0)
                {
                    this.Downloads = null;
                }
                else
                {
                    this.Downloads = Action.Downloads;
                }

                // SaveData must run before Disarm, which sets Downloads to null; in the other
                // order the saved value would always be null.
                this.SaveData(Context);
                this.Disarm();
            }

            base.Execute(Context);
        }
    }
}
