/*
 * Fetches one card by its short code for a web action and, if a card comes back, updates its
 * linked card, records a history entry and sets its rating. Create stores the short code, the
 * action and the database settings, and LoadData reads them back with Env and web-service
 * fallbacks. Initialise skips the run while the Plus subscription has expired, and Arm refuses to
 * run without an active web session before it opens the database. After the work, SaveData records
 * Errors and LastException and Disarm disposes the database.
 */
using System;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Description;

using Quartz;
using NLog;

using Ralsalio;
using Ralsalio.Actions;
using Ralsalio.Card;
using Ralsalio.Sql;
using Ralsalio.Web;

namespace Ralsalio.BranoVia.Scheduler.Jobs.Web
{
    public class Grab : Base, IStatefulJob
    {
        private Logger Log = LogManager.GetCurrentClassLogger();

        private string ShortCode = "";
        private Ralsalio.Web.Items.Action Action;
        private string DatabasePath = "";
        private SecureString DatabaseKey;
        private Sql.RalsalioDatabase Database;

        public static JobDetail Create(string Name, string Group, string ShortCode, Ralsalio.Web.Items.Action Action, string DatabasePath, SecureString DatabaseKey)
        {
            var retValue = new JobDetail(Name, Group, typeof(Grab));

            var data = new JobDataMap();
            data["ShortCode"] = ShortCode;
            // The enum is stored as it is; LoadData reads it back with GetInt and casts it to
            // Ralsalio.Web.Items.Action.
            data["Action"] = Action;
            data["DatabasePath"] = DatabasePath;
            data["DatabaseKey"] = DatabaseKey;
            retValue.JobDataMap = data;

            return retValue;
        }

        public override void LoadData(JobExecutionContext Context)
        {
            var data = Context.MergedJobDataMap;

            this.ShortCode = data.GetString("ShortCode");
            this.Action = (Ralsalio.Web.Items.Action)data.GetInt("Action");
            this.DatabasePath = data.GetString("DatabasePath");
            this.DatabaseKey = data.Get("DatabaseKey") as SecureString;

            if (String.IsNullOrEmpty(this.DatabasePath))
            {
                this.DatabasePath = Env.RalsalioDatabasePath;
            }

            if (this.DatabaseKey == null)
            {
                this.DatabaseKey = Ralsalio.Web.Service.DatabaseKey;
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
            // Checked first, so no database is opened when there is no web session.
            if (!Ralsalio.Web.Service.SessionActive) return false;

            if (this.DatabasePath == null) return false;
            if (this.DatabasePath == "") return false;

            this.Database = new Sql.RalsalioDatabase(this.DatabasePath, this.DatabaseKey);
            if (this.Database == null) return false;

            // Once the database is open, the base class's own checks decide the result.
            return base.Arm();
        }

        public override void Disarm()
        {
            if (Database != null)
            {
                this.Database.Dispose();
            }
        }

        protected override bool Initialise(JobExecutionContext Context)
        {
            // Checked before the base initialisation, so an expired subscription stops the run
            // with only a debug message, and no error is recorded here.
            if (Ralsalio.Web.Service.PlusExpired)
            {
                Log.Debug(String.Format("Skipping {0} - Subscription has expired.", Context.JobDetail.Name));
                return false;
            }

            return base.Initialise(Context);
        }

        public override void Execute(JobExecutionContext Context)
        {
            if (!this.Initialise(Context)) return;

            var GrabAction = new GrabAction(this.Database);
            Ralsalio.Card.Base card = null;

            try
            {
                // Only these actions grab a card (UpdateList queues DownloadPending); any other
                // action leaves card null, so nothing below runs.
                switch (this.Action)
                {
                    case Ralsalio.Web.Items.Action.DownloadPending:
                    case Ralsalio.Web.Items.Action.Download:
                    case Ralsalio.Web.Items.Action.Bookmark:
                    case Ralsalio.Web.Items.Action.PromptUser:
                        // A null result means no card was grabbed, and the steps below are then
                        // skipped.
                        card = GrabAction.GrabCard(this.ShortCode, false);
                        if (card != null)
                        {
                            GrabAction.UpdateLinkedCardEx(card);
                        }
                        break;
                }

                if (card != null)
                {
                    // The history entry uses the card's own last download action, not this job's
                    // Action.
                    GrabAction.AddHistory(card, card.Audit.LastDownloadAction);

                    var Workflow = new VerificationWorkflow(card, this.Database, null);
                    Workflow.SetRating();
                }
            }
            catch (System.Exception ex)
            {
                this.SetLastException(ex);
                // The short code is added to the message so the failing card can be found in the
                // log.
                Log.ErrorException(String.Format("{0} - {1}", ex.Message, this.ShortCode), ex);
            }
            finally
            {
                // Runs after success or failure, so the error state is always saved and the
                // database released.
                this.SaveData(Context);
                this.Disarm();
            }

            base.Execute(Context);
        }
    }
}
