/*
 * Runs the automatic card synchronisation once per execution, but only while the
 * Sync_Automatically setting is on. Errors are recorded and logged, and job data is saved and
 * Disarm called before the base Execute runs.
 */
using System;
using Ralsalio;
using Ralsalio.Actions;
using Ralsalio.Scheduler.Jobs;
using Ralsalio.Outlook.Properties;
using Quartz;

namespace Ralsalio.Outlook.Scheduler.Jobs
{
    public class SynchroniseCards : Base, Ralsalio.Scheduler.Jobs.IJob, IStatefulJob, Quartz.IJob
    {
        public SynchroniseCards() { }

        private readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The job takes no parameters, so its data map starts empty.
        /// </summary>
        public static JobDetail Create(string Name, string Group)
        {
            var jobDetail = new JobDetail(Name, Group, typeof(SynchroniseCards));

            var jobData = new JobDataMap();

            jobDetail.JobDataMap = jobData;

            return jobDetail;
        }

        public override void Execute(JobExecutionContext Context)
        {
            Queue = false;

            if (!Initialise(Context))
            {
                return;
            }

            try
            {
                SetErrors(false);

                // The setting is read on every run, so changing it takes effect at the next
                // execution.
                if (Properties.Settings.Default.Sync_Automatically)
                {
                    var Sync = new UpdateCard();
                    Sync.AutoSynchronisation();
                    Sync = null;
                }
            }
            catch (Exception Err)
            {
                SetLastException(Err);
                Log.ErrorException(Err.Message, Err);
            }
            finally
            {
                SaveData(Context);

                Disarm();
            }

            base.Execute(Context);
        }
    }
}
