using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using NLog;
using Quartz;
using Quartz.Impl;

namespace Ralsalio
{
    public class QuartzScheduler
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private IScheduler Scheduler;                                                   // scheduler object
        public QuartzSchedulerStatus Status
        {                                                                       // scheduler status
            get
            {
                // Null and shut down are both reported as Shutdown. A shut-down scheduler cannot
                // be started again, so a new instance is needed.
                if (Scheduler == null) { return QuartzSchedulerStatus.Shutdown; }                   // scheduler created?
                if (Scheduler.IsShutdown) { return QuartzSchedulerStatus.Shutdown; }                // scheduler shutting down?
                // Standby is checked before started: IsStarted stays true for a paused scheduler.
                if (Scheduler.InStandbyMode) { return QuartzSchedulerStatus.Paused; }               // scheduler paused?
                if (Scheduler.IsStarted) { return QuartzSchedulerStatus.Started; }                  // scheduler started?
                return QuartzSchedulerStatus.Unknown;                               // unknown status?
            }
        }

        /// <summary>
        /// An empty XmlPath means no job definition file is loaded.
        /// </summary>
        public QuartzScheduler() : this("Not Named!", "") { }
        public QuartzScheduler(string Name, string XmlPath)                             // create object
        {
            NameValueCollection Properties = new NameValueCollection();                 // properties bag

            Properties["quartz.scheduler.instanceName"] = Name;                         // specify scheduler name
            Properties["quartz.threadPool.type"] = "Quartz.Simpl.SimpleThreadPool, Quartz";    // specify built in thread pool
            Properties["quartz.threadPool.threadCount"] = "5";                          // set five threads (default)
            Properties["quartz.threadPool.threadPriority"] = "Normal";                  // with normal priority (default)
            Properties["quartz.jobStore.misfireThreshold"] = "60000";                   // jobs allowed to exceed execution time by 60s (default)
            // Jobs and triggers are kept only in memory, so everything scheduled is lost when the
            // process ends unless the XML file defines it again.
            Properties["quartz.jobStore.type"] = "Quartz.Simpl.RAMJobStore, Quartz";

            // Only the empty string skips the plugin; a null path still sets the plugin up.
            if (XmlPath != "")                                                          // if we have specified filepath to job definitions,
            {
                Properties["quartz.plugin.xml.type"] = "Quartz.Plugin.Xml.JobInitializationPlugin, Quartz"; // init plugin that loads the xml
                Properties["quartz.plugin.xml.fileNames"] = XmlPath;                    // specify file path
            }

            ISchedulerFactory Factory = new StdSchedulerFactory(Properties);    // create factory with the properties
            // A factory built with the same instance name hands back that named scheduler, so two
            // wrappers with one name may share one scheduler.
            Scheduler = Factory.GetScheduler();                             // fetch scheduler instance
        }

        public void Start() { Scheduler.Start(); }
        public void Stop(bool WaitForJobs) { Scheduler.Shutdown(WaitForJobs); }
        public void Pause() { Scheduler.Standby(); }
        /// <summary>
        /// Resume is the same call as Start; it leaves standby mode.
        /// </summary>
        public void Resume() { Scheduler.Start(); }
        public void Interrupt()
        {
            var JEC = Scheduler.GetCurrentlyExecutingJobs();
            string JobName;
            string JobGroup;

            foreach (JobExecutionContext CurrentJob in JEC)
            {
                JobName = CurrentJob.JobDetail.Name;
                JobGroup = CurrentJob.JobDetail.Group;
                // Each executing job is asked to stop by name and group. A job that cannot be
                // interrupted makes the call throw, and the remaining jobs are then not
                // interrupted.
                Scheduler.Interrupt(JobName, JobGroup);
            }
        }

        public void QueueJob(string JobName, string JobGroup, string TriggerName, string TriggerGroup, Dictionary<string, object> Data) { QueueJob(Scheduler, JobName, JobGroup, TriggerName, TriggerGroup, Data); }
        public static void QueueJob(IScheduler Scheduler, string JobName, string JobGroup, string TriggerName, string TriggerGroup, Dictionary<string, object> Data)
        {
            if (Scheduler == null) { throw new InvalidOperationException(string.Format("Did not queue job {0}/{1}; Scheduler is not initialised!", JobName, JobGroup)); }

            var JobDetail = Scheduler.GetJobDetail(JobName, JobGroup);                                 // job details
            // An unknown job is skipped without any error, so the caller cannot tell whether
            // anything was queued.
            if (JobDetail != null)                                              // does the job exist?
            {
                Trigger Trigger = Scheduler.GetTrigger(TriggerName, TriggerGroup); // do not overwrite exisiting run before schuduling
                // An existing trigger with this name is never replaced. Callers need a unique
                // trigger name for each run.
                if (Trigger != null) { throw new SchedulerException(string.Format("Trigger {0}/{1} already exists. Job {2}/{3} was not scheduled for execution.", TriggerName, TriggerGroup, JobName, JobGroup)); }

                var NewTrigger = new SimpleTrigger(TriggerName, TriggerGroup, DateTime.UtcNow); // schedule to run right now
                NewTrigger.JobName = JobName;                                       // attach trigger to job
                NewTrigger.JobGroup = JobGroup;

                // Data is refused for non-stateful jobs, and it is checked before scheduling so
                // nothing is half queued. A null Data throws here.
                if (Data.Count > 0 && !JobDetail.Stateful)                              // only add data for stateful jobs
                { throw new SchedulerException(string.Format("Cannot add data to Trigger {0}/{1} for non-stateful Job {2}/{3}", TriggerName, TriggerGroup, JobName, JobGroup)); }
                foreach (var Key in Data.Keys) { NewTrigger.JobDataMap.Put(Key, Data[Key]); }       // add data

                Scheduler.ScheduleJob(NewTrigger);                                                  // schedule the job for immediate execution
            }
        }

        public void QueueJob(string JobName, string JobGroup, Trigger Trigger, Dictionary<string, object> Data) { QueueJob(Scheduler, JobName, JobGroup, Trigger, Data); }
        public static void QueueJob(IScheduler Scheduler, string JobName, string JobGroup, Trigger Trigger, Dictionary<string, object> Data)
        {
            if (Scheduler == null) { throw new InvalidOperationException(string.Format("Did not queue job {0}/{1}; Scheduler is not initialised!", JobName, JobGroup)); }

            var JobDetail = Scheduler.GetJobDetail(JobName, JobGroup);                                 // job details
            if (JobDetail != null)                                              // does the job exist?
            {
                // Same rule as above, applied to a trigger passed in by the caller. Its own name
                // and group must be unique or ScheduleJob throws.
                if (Data.Count > 0 && !JobDetail.Stateful)                              // only add data for stateful jobs
                { throw new SchedulerException(string.Format("Cannot add data to Trigger {0}/{1} for non-stateful Job {2}/{3}", Trigger.Name, Trigger.Group, JobName, JobGroup)); }
                foreach (var Key in Data.Keys) { Trigger.JobDataMap.Put(Key, Data[Key]); }       // add data

                Scheduler.ScheduleJob(Trigger);                                                  // queue the trigger for the job
            }
        }

        /// <summary>
        /// Counts running instances of one job. A job can pass its own context as Exclude so that
        /// it leaves itself out, for example to see whether another copy is already running.
        /// </summary>
        public int JobCount(string JobName, string JobGroup) { return JobCount(Scheduler, JobName, JobGroup, null); }
        public int JobCount(string JobName, string JobGroup, JobExecutionContext Exclude) { return JobCount(Scheduler, JobName, JobGroup, Exclude); }
        public static int JobCount(IScheduler Scheduler, string JobName, string JobGroup, JobExecutionContext Exclude)
        {
            // This message says "queue" even though the method only counts jobs.
            if (Scheduler == null) { throw new InvalidOperationException(string.Format("Did not queue job {0}/{1}; Scheduler is not initialised!", JobName, JobGroup)); }

            var JobCount = 0;                                                                   // init counter
            var EC = Scheduler.GetCurrentlyExecutingJobs();                                     // return executing job list
            foreach (object CurrentEC in EC)                                                    // loop through them all
            {
                if (CurrentEC is JobExecutionContext)                                           // if genuine job object,
                {
                    var JEC = CurrentEC as JobExecutionContext;                                 // cast object
                    // Contexts are compared with Equals, so a context is excluded only when Equals
                    // matches it.
                    if (Exclude == null || !JEC.Equals(Exclude))                                // if a valid job and not to exclude val
                    {
                        if (JEC.JobDetail.Name == JobName && JEC.JobDetail.Group == JobGroup)   // if it is the correct job?
                        { JobCount++; }                                                         // increment job count
                    }
                }
            }
            return JobCount;                                                                    // return final job count
        }

        public void PauseJob(string JobName, string JobGroup) { Scheduler.PauseJob(JobName, JobGroup); }
        public void ResumeJob(string JobName, string JobGroup) { Scheduler.ResumeJob(JobName, JobGroup); }
        public void PauseTrigger(string TriggerName, string TriggerGroup) { Scheduler.PauseTrigger(TriggerName, TriggerGroup); }
        public void ResumeTrigger(string TriggerName, string TriggerGroup) { Scheduler.ResumeTrigger(TriggerName, TriggerGroup); }
    }
}
