/*
 * Base class for interruptible Quartz jobs that follow a load, arm, run, disarm and queue-next
 * lifecycle. Subclasses override LoadData to read the job data map and Arm to open their
 * resources. They call Initialise at the start of Execute and base.Execute at the end, so the next
 * job is queued only after their own work. Error state is kept in mErrors and mLastException, and
 * SetLastException sets both. When Queue is false, Initialise skips the run if the scheduler
 * already counts a job with the same name and group.
 */
using System;
using System.Collections.Generic;
using Quartz;
using NLog;

namespace Ralsalio.Scheduler.Jobs
{
    public abstract class Base : IInterruptableJob
    {
        private Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Protected so that subclasses can read or reset it. Interrupt only sets this flag and
        /// does not stop running work itself.
        /// </summary>
        protected bool mInterrupted = false;
        private bool mQueue = true;
        private bool mErrors = false;
        private Exception mLastException;

        public bool Interrupted { get { return mInterrupted; } }
        public bool Queue { get { return mQueue; } set { mQueue = value; } }

        public bool Errors { get { return mErrors; } }
        protected void SetErrors(bool Value) { mErrors = Value; }

        public Exception LastException { get { return mLastException; } }
        /// <summary>
        /// Recording an exception also sets Errors, which then stays true until a subclass calls
        /// SetErrors(false).
        /// </summary>
        protected void SetLastException(Exception Value) { mLastException = Value; mErrors = true; }

        public virtual void LoadData(JobExecutionContext Context) { }
        public virtual void SaveData(JobExecutionContext Context) { }

        public virtual bool Arm() { return true; }
        public virtual void Disarm() { }

        /// <summary>
        /// Returns false to tell the caller to skip the run. The steps run in a fixed order: the
        /// duplicate check, then LoadData, then Arm.
        /// </summary>
        protected virtual bool Initialise(JobExecutionContext Context)
        {
            if (!Queue && Context.Scheduler != null)
            {
                // Any count above zero ends the run before any data is loaded or any resource is
                // opened.
                if (QuartzScheduler.JobCount(Context.Scheduler, Context.JobDetail.Name, Context.JobDetail.Group, Context) > 0) { return false; }
            }

            // Load Data
            try
            {
                LoadData(Context);
                // If Arm fails, a JobExecutionException is recorded as the last error without
                // being thrown, and SaveData is not called on this path.
                if (!Arm()) { Log.Debug("Cannot prepare objects for job {0}", Context.JobDetail.Name); SetLastException(new JobExecutionException(string.Format("Cannot prepare objects for job {0}", Context.JobDetail.Name))); return false; }
            }

            // Catch Data Load and Parse errors
            catch (Exception Ex) { SetLastException(Ex); Log.ErrorException(Ex.Message, Ex); SaveData(Context); return false; }
            return true;
        }

        public virtual void Execute(JobExecutionContext Context)
        {
            // Queue Next Job
            QueueNextJob(Context);
        }

        public virtual void Interrupt() { Log.Warn("Job execution interrupted!"); mInterrupted = true; }

        /// <summary>
        /// Chaining needs both NextJobName and NextJobGroup in the job's own data map; if either is
        /// missing, nothing is queued. For example, job "Scan" with next job "Clean" gets the
        /// trigger "Scan-Clean-Trigger" in the next job's group.
        /// </summary>
        public void QueueNextJob(JobExecutionContext Context)
        {
            // Trigger Next Job
            var nextJobName = Context.JobDetail.JobDataMap.GetString("NextJobName");
            var nextJobGroup = Context.JobDetail.JobDataMap.GetString("NextJobGroup") as string;
            if (nextJobName == null) { return; }
            if (nextJobGroup == null) { return; } // Could be null

            var triggerName = string.Format("{0}-{1}-Trigger", Context.JobDetail.Name, nextJobName);
            var triggerGroup = nextJobGroup;
            QueueJob(Context, nextJobName, nextJobGroup, triggerName, triggerGroup);
        }

        public void QueueJob(JobExecutionContext Context, string JobName, string JobGroup, string TriggerName, string TriggerGroup)
        {
            // Queues the job with an empty data dictionary.
            QueueJob(Context, JobName, JobGroup, TriggerName, TriggerGroup, new Dictionary<string, object>());
        }

        public void QueueJob(JobExecutionContext Context, string JobName, string JobGroup, string TriggerName, string TriggerGroup, Dictionary<string, object> Data)
        {
            // Scheduler failures are logged as warnings and swallowed, so a failed queue never
            // fails the current job.
            try
            {
                QuartzScheduler.QueueJob(Context.Scheduler, JobName, JobGroup, TriggerName, TriggerGroup, Data);
            }
            catch (InvalidOperationException Ex) { Log.WarnException(string.Format("Unable to create trigger '{0}/{1}' for job '{2}/{3}'. {4}", TriggerName, TriggerGroup, JobName, JobGroup, Ex.Message), Ex); }
            catch (SchedulerException Ex) { Log.WarnException(string.Format("Unable to create trigger '{0}/{1}' for job '{2}/{3}'. {4}", TriggerName, TriggerGroup, JobName, JobGroup, Ex.Message), Ex); }
        }
    }
}
