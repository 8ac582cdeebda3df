/*
 * Verifies cards from the cards index in batches spread across runs and, while the web session is
 * active, also updates each verified card's rating. The job is stateful: the References list of
 * card keys still to check is loaded from the JobDataMap. It is rebuilt from all distinct cards
 * once it is null or empty, worked through from its head for at most Env.VerifyCountThreshold
 * cards per run, and saved back for the next run. ProcessCard handles one card and always removes
 * it from the head of the list, which is what moves the batch forward. SaveData must run before
 * Disarm, because Disarm clears References.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;

using NLog;

using Quartz;

using Ralsalio;
using Ralsalio.Actions;
using Ralsalio.Card;
using Ralsalio.Scheduler.Jobs;
using Ralsalio.Sql;
using Ralsalio.Web;

namespace Ralsalio.BranoVia.Scheduler.Jobs
{
    public class Verify : Ralsalio.Scheduler.Jobs.Base, IStatefulJob
    {
        private Logger Log = LogManager.GetCurrentClassLogger();

        private string CardsIndexFolder = "";
        private string DatabasePath = "";
        private SecureString DatabaseKey;
        private CardsIndex CardsIndex;
        private Ralsalio.Sql.RalsalioDatabase Database;
        /// <summary>
        /// Card keys not yet verified in the current pass, consumed from index 0.
        /// </summary>
        private IList<CardsIndex.PrimaryKey> References;

        public static JobDetail Create(string Name, string Group, string CardsIndexFolder, string DatabasePath, SecureString DatabaseKey)
        {
            var retValue = new JobDetail(Name, Group, typeof(Verify));

            var data = new JobDataMap();
            data["CardsIndexFolder"] = CardsIndexFolder;
            data["DatabaseKey"] = DatabaseKey;
            data["DatabasePath"] = DatabasePath;
            retValue.JobDataMap = data;

            return retValue;
        }

        public override void LoadData(JobExecutionContext Context)
        {
            var data = Context.MergedJobDataMap;

            this.CardsIndexFolder = data.GetString("CardsIndexFolder");
            this.DatabasePath = data.GetString("DatabasePath");
            this.DatabaseKey = data.Get("DatabaseKey") as SecureString;

            // Null on the first run, empty after the list was used up; Execute then rebuilds it from
            // every distinct card.
            this.References = data["References"] as List<CardsIndex.PrimaryKey>;

            if (String.IsNullOrEmpty(this.CardsIndexFolder))
            {
                this.CardsIndexFolder = Env.CardsIndexFolder;
            }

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
            data["References"] = this.References;
            data["Errors"] = this.Errors;
            data["LastException"] = this.LastException;
        }

        /// <summary>
        /// LoadData already replaced empty values with the Env defaults, so these checks fail only
        /// if those defaults are empty too.
        /// </summary>
        public override bool Arm()
        {
            if (this.CardsIndexFolder == null) return false;
            if (this.CardsIndexFolder == "") return false;

            if (this.DatabasePath == null) return false;
            if (this.DatabasePath == "") return false;

            this.CardsIndex = new CardsIndex();
            this.CardsIndex.Open(this.CardsIndexFolder);

            this.Database = new RalsalioDatabase(this.DatabasePath, this.DatabaseKey);
            if (this.Database == null) return false;

            return true;
        }

        public override void Disarm()
        {
            if (this.Database != null)
            {
                this.Database.Dispose();
                this.Database = null;
            }

            if (this.CardsIndex != null)
            {
                this.CardsIndex.Close();
                this.CardsIndex.Dispose();
                this.CardsIndex = null;
            }

            this.References = null;
        }

        public override void Execute(JobExecutionContext Context)
        {
            // Ignore the 'queued' flag
            this.Queue = false;

            if (!this.Initialise(Context)) return;

            try
            {
                this.SetErrors(false);

                // Example: with 120 distinct cards and a threshold of 50, three runs process 50,
                // 50 and 20 cards, and the fourth run finds the list empty and starts a new pass.
                if (this.References == null || this.References.Count == 0)
                {
                    this.References = this.CardsIndex.DistinctCards();
                }

                // Each iteration shrinks the list by one because ProcessCard removes its card. The
                // loop therefore ends at the threshold, when the list runs out, or when the job is
                // interrupted.
                for (var i = 0; i < Env.VerifyCountThreshold && (this.References != null && this.References.Count > 0); i++)
                {
                    if (this.Interrupted) break;

                    try
                    {
                        this.ProcessCard();
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure together with the card at the head of the list, if
                        // there is one, and lets the loop continue instead of ending the batch.
                        var shortCode = "";
                        var cardId = "";

                        if (this.References.Count > 0)
                        {
                            shortCode = this.References[0].ShortCode;
                            cardId = this.References[0].CardId;
                        }

                        this.SetLastException(ex);
                        
                        Log.ErrorException(String.Format("{0} - {1} | {2}", ex.Message, cardId, shortCode), ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.SetLastException(ex);
                Log.ErrorException(ex.Message, ex);
            }
            finally
            {
                // Saves the shortened References before Disarm sets the field to null.
                this.SaveData(Context);
                this.Disarm();
            }

            base.Execute(Context);
        }

        /// <summary>
        /// Returns true when the card was verified or the list was empty. Returns false when the
        /// card is missing, is a stub, fails verification or throws.
        /// </summary>
        private bool ProcessCard()
        {
            if (this.References.Count <= 0) return true;

            var reference = this.References[0];

            try
            {
                // Looks the card up by the ShortCode and CardId pair held in the key.
                var card = this.CardsIndex.Card(reference.ShortCode, reference.CardId);
                if (card == null) return false;

                // Stub cards are skipped without verification; the finally block still removes
                // them from the list.
                if (card.Audit.IsStub) return false;

                var Workflow = new VerificationWorkflow(card, this.Database, null);

                if (!Workflow.Verify())
                {
                    return false;
                }

                // The rating is set only while the web session is active; otherwise only
                // verification runs and a debug line is logged.
                if (Ralsalio.Web.Service.SessionActive)
                {
                    Workflow.SetRating();
                }
                else
                {
                    Log.Debug("Skipped Rating check - Session is not active");
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex.Message);
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns, so a card that cannot be
                // verified is not retried until the list is rebuilt.
                this.References.Remove(reference);
            }

            return true;
        }
    }
}
