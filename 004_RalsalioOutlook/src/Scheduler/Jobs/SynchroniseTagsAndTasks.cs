using System;
using Quartz;
using Ralsalio.Controls;
using Ralsalio.Scheduler.Jobs;

namespace Ralsalio.Outlook.Scheduler.Jobs
{
    public class SynchroniseTagsAndTasks : Base, Ralsalio.Scheduler.Jobs.IJob, IStatefulJob, Quartz.IJob
    {
        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public static JobDetail Create(string Name, string Group)
        {
            // Create the scheduled job details, specify the name, group and job type.
            var job = new JobDetail(Name, Group, typeof(SynchroniseTagsAndTasks));

            // Create the job data map
            var jobDataMap = new JobDataMap();
            // The job data map starts empty, and Execute reads and saves any per-run data through
            // the Base class.
            job.JobDataMap = jobDataMap;

            return job;
        }

        public override void Execute(JobExecutionContext Context)
        {
            // Ensure the job is not deferred to the queue.
            Queue = false;

            // Initialise the defaults for the job and arm the job for context sensitive frequency calculations.
            if (!Initialise(Context))
                return;

            try
            {
                // Setting the error flag to false first marks the run as clean. Any exception
                // below records the error but does not stop SaveData and Disarm.
                SetErrors(false);       // Assume this run will have no errors.
            }
            catch (Exception ex)
            {
                SetLastException(ex);
                Log.ErrorException(ex.Message, ex);
            }
            finally
            {
                // Save the current data to the next scheduled times.
                SaveData(Context);
                Disarm();
            }
            // The Base execute runs after the data has been saved and the job disarmed, so it
            // always sees the state this run saved.
            base.Execute(Context);
        }
    }
}
