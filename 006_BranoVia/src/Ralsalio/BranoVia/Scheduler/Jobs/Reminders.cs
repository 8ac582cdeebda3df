/*
 * Checks the cards index for reminders due at the time of each run and, when any are found, raises
 * a ReminderDue notification on the WPF UI thread. Create packs the database path, key and index
 * folder into a Quartz JobDataMap. LoadData reads them back and fills gaps from Env and the web
 * service key, and Arm opens the database and the index. Execute runs the query; its finally block
 * then settles any open index transaction, writes Errors and LastException back through SaveData
 * and releases everything with Disarm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Win32;

using Quartz;

using NLog;

using Ralsalio.Card;
using Ralsalio.Scheduler.Jobs;

namespace Ralsalio.BranoVia.Scheduler.Jobs
{
    public class Reminders : Ralsalio.Scheduler.Jobs.Base
    {
        private Logger Log = LogManager.GetCurrentClassLogger();

        private string DatabasePath = "";
        private SecureString DatabaseKey;
        private string CardsIndexFolder = "";
        private Ralsalio.Sql.RalsalioDatabase Database;

        /// <summary>
        /// The key is stored in the map as a plain object, so LoadData has to cast it back to
        /// SecureString.
        /// </summary>
        public static JobDetail Create(string Name, string Group, string DatabasePath, SecureString DatabaseKey, string CardsIndexFolder)
        {
            var retValue = new JobDetail(Name, Group, typeof(Reminders));

            var data = new JobDataMap();
            data["DatabasePath"] = DatabasePath;
            data["DatabaseKey"] = DatabaseKey;
            data["CardsIndexFolder"] = CardsIndexFolder;
            retValue.JobDataMap = data;

            return retValue;
        }

        public override void LoadData(JobExecutionContext Context)
        {
            // The merged map combines the job's data with its trigger's, so a trigger can override
            // the values set in Create; SaveData writes to the job's own map instead.
            var data = Context.MergedJobDataMap;

            this.DatabasePath = data.GetString("DatabasePath");
            // The "as" cast turns a missing or non-SecureString value into null, which the
            // fallback below then replaces.
            this.DatabaseKey = data.Get("DatabaseKey") as SecureString;
            this.CardsIndexFolder = data.GetString("CardsIndexFolder");

            if (String.IsNullOrEmpty(this.DatabasePath))
            {
                this.DatabasePath = Env.RalsalioDatabasePath;
            }

            if (String.IsNullOrEmpty(this.CardsIndexFolder))
            {
                this.CardsIndexFolder = Env.CardsIndexFolder;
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

        /// <summary>
        /// LoadData already replaces empty paths with the Env defaults, so these checks fail only
        /// when those defaults are empty too, and then nothing is opened.
        /// </summary>
        public override bool Arm()
        {
            if (this.DatabasePath == null) return false;
            if (this.DatabasePath == "") return false;

            if (this.CardsIndexFolder == null) return false;
            if (this.CardsIndexFolder == "") return false;

            this.Database = new Sql.RalsalioDatabase(this.DatabasePath, this.DatabaseKey);
            if (this.Database == null) return false;

            this.CardsIndex = new CardsIndex();
            this.CardsIndex.Open(this.CardsIndexFolder);

            return true;
        }

        public override void Disarm()
        {
            if (this.CardsIndex != null)
            {
                this.CardsIndex.Close();
                this.CardsIndex.Dispose();
            }

            if (Database != null)
            {
                this.Database.Dispose();
                this.Database = null;
            }
        }

        private CardsIndex CardsIndex;

        public override void Execute(JobExecutionContext Context)
        {
            // Ignore the 'queued' flag
            this.Queue = false;

            if (!this.Initialise(Context)) return;

            try
            {
                this.SetErrors(false);

                // Only the ShortCode and CardId fields are requested; the result is used just for
                // its count.
                var result = this.CardsIndex.Reminders(DateTime.Now, new string[] { "ShortCode", "CardId" });

                // Job threads are not the WPF UI thread, so the notification is marshalled through
                // the application dispatcher; Invoke blocks until the lambda has run.
                if (Windows.Tasks.Default != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (result.Count > 0)
                        {
                            Windows.Tasks.Default.Notify(TaskStatus.ReminderDue);
                        }
                    }));
                }
            }
            catch (System.Exception ex)
            {
                this.SetLastException(ex);
                Log.ErrorException(ex.Message, ex);
            }
            finally
            {
                // Rolls back when the Errors flag is set and commits otherwise; the flag was
                // cleared at the start of the try block.
                if (this.CardsIndex.InTransaction)
                {
                    if (this.Errors)
                    {
                        this.CardsIndex.RollbackTransaction();
                    }
                    else
                    {
                        this.CardsIndex.CommitTransaction();
                    }
                }

                // SaveData runs before Disarm, so the error state is recorded even when the query
                // threw.
                this.SaveData(Context);
                this.Disarm();
            }

            base.Execute(Context);
        }
    }
}
