// Stand-in for Quartz.NET 1.x: IScheduler and ISchedulerFactory (written from this tree's callers;
// the implementation Quartz.Impl.StdScheduler hands on to a Quartz 3.x scheduler).
using System;
using System.Collections;

namespace Quartz
{
    public interface IScheduler
    {
        /// <summary>Starts firing triggers, also after Standby.</summary>
        void Start();
        /// <summary>Stops firing triggers until Start; running jobs go on.</summary>
        void Standby();
        /// <summary>Stops for good; with waitForJobsToComplete it returns when running jobs have ended.</summary>
        void Shutdown(bool waitForJobsToComplete);

        bool IsShutdown { get; }
        /// <summary>True once Start was called, also while in standby or after shutdown.</summary>
        bool IsStarted { get; }
        bool InStandbyMode { get; }

        /// <summary>The JobExecutionContext of every job running now.</summary>
        IList GetCurrentlyExecutingJobs();
        /// <summary>Calls Interrupt on every running instance of the job; false when none runs.
        /// Throws SchedulerException when the job is not an IInterruptableJob.</summary>
        bool Interrupt(string jobName, string groupName);

        /// <summary>A copy of the stored job, or null.</summary>
        JobDetail GetJobDetail(string jobName, string jobGroup);
        /// <summary>A copy of the stored trigger, or null.</summary>
        Trigger GetTrigger(string triggerName, string triggerGroup);
        TriggerState GetTriggerState(string triggerName, string triggerGroup);

        /// <summary>Schedules a trigger for the stored job it names; gives the first fire time (UTC).</summary>
        DateTime ScheduleJob(Trigger trigger);
        /// <summary>Replaces a trigger by a new one for the same job; null when the old one is not there.</summary>
        DateTime? RescheduleJob(string triggerName, string groupName, Trigger newTrigger);
        bool UnscheduleJob(string triggerName, string groupName);

        void PauseJob(string jobName, string groupName);
        void ResumeJob(string jobName, string groupName);
        void PauseTrigger(string triggerName, string groupName);
        void ResumeTrigger(string triggerName, string groupName);
    }

    public interface ISchedulerFactory
    {
        IScheduler GetScheduler();
    }
}
