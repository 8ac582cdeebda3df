// Stand-in for Quartz.NET 1.x: the IScheduler that StdSchedulerFactory hands out, passing each
// call on to a Quartz 3.x scheduler (threads, RAM job store, triggers).
extern alias Quartz3;

using System;
using System.Collections;
using System.Collections.Generic;
using Quartz.Core;
using Q3 = Quartz3::Quartz;

namespace Quartz.Impl
{
    internal sealed class StdScheduler : IScheduler
    {
        private const string ContextKey = "Quartz 1.x scheduler";
        private static readonly object Sync = new object();

        private readonly Q3.IScheduler Inner;
        private readonly List<JobExecutionContext> Executing = new List<JobExecutionContext>();

        private StdScheduler(Q3.IScheduler inner) { Inner = inner; }

        /// <summary>
        /// One 1.x scheduler per Quartz 3.x scheduler, kept in its context, so that jobs and
        /// callers see the same list of executing jobs.
        /// </summary>
        internal static StdScheduler For(Q3.IScheduler inner)
        {
            lock (Sync)
            {
                object existing;
                if (inner.Context.TryGetValue(ContextKey, out existing)) { return (StdScheduler)existing; }
                var scheduler = new StdScheduler(inner);
                inner.Context.Put(ContextKey, scheduler);
                return scheduler;
            }
        }

        internal void Began(JobExecutionContext context) { lock (Executing) { Executing.Add(context); } }
        internal void Ended(JobExecutionContext context) { lock (Executing) { Executing.Remove(context); } }

        public void Start() { Bridge.Call(() => Inner.Start()); }
        public void Standby() { Bridge.Call(() => Inner.Standby()); }
        public void Shutdown(bool waitForJobsToComplete) { Bridge.Call(() => Inner.Shutdown(waitForJobsToComplete)); }

        public bool IsShutdown { get { return Inner.IsShutdown; } }
        public bool IsStarted { get { return Inner.IsStarted; } }
        public bool InStandbyMode { get { return Inner.InStandbyMode; } }

        public IList GetCurrentlyExecutingJobs()
        {
            lock (Executing) { return new List<JobExecutionContext>(Executing); }
        }

        public bool Interrupt(string jobName, string groupName)
        {
            var found = false;
            foreach (JobExecutionContext context in GetCurrentlyExecutingJobs())
            {
                if (context.JobDetail.Name != jobName || context.JobDetail.Group != Bridge.Group(groupName)) { continue; }
                found = true;
                var job = context.JobInstance as IInterruptableJob;
                // This stub throws the plain SchedulerException, whereas Quartz.NET 1.x throws
                // UnableToInterruptJobException, a subtype of it; instances checked before the
                // failing one have already been interrupted.
                if (job == null)
                { throw new SchedulerException(string.Format("Job {0}.{1} can not be interrupted, since it does not implement Quartz.IInterruptableJob", context.JobDetail.Group, jobName)); }
                job.Interrupt();
            }
            return found;
        }

        public JobDetail GetJobDetail(string jobName, string jobGroup)
        {
            var job = Bridge.Call(() => Inner.GetJobDetail(new Q3.JobKey(jobName, Bridge.Group(jobGroup))));
            return job == null ? null : Bridge.FromQuartz3(job);
        }

        public Trigger GetTrigger(string triggerName, string triggerGroup)
        {
            var trigger = Bridge.Call(() => Inner.GetTrigger(new Q3.TriggerKey(triggerName, Bridge.Group(triggerGroup))));
            return trigger == null ? null : Bridge.FromQuartz3(trigger);
        }

        public TriggerState GetTriggerState(string triggerName, string triggerGroup)
        {
            return Bridge.FromQuartz3(Bridge.Call(() => Inner.GetTriggerState(new Q3.TriggerKey(triggerName, Bridge.Group(triggerGroup)))));
        }

        public DateTime ScheduleJob(Trigger trigger)
        {
            var quartz3 = Bridge.ToQuartz3(trigger);
            return Bridge.Call(() => Inner.ScheduleJob(quartz3)).UtcDateTime;
        }

        public DateTime? RescheduleJob(string triggerName, string groupName, Trigger newTrigger)
        {
            var quartz3 = Bridge.ToQuartz3(newTrigger);
            var next = Bridge.Call(() => Inner.RescheduleJob(new Q3.TriggerKey(triggerName, Bridge.Group(groupName)), quartz3));
            return next.HasValue ? next.Value.UtcDateTime : (DateTime?)null;
        }

        public bool UnscheduleJob(string triggerName, string groupName)
        {
            return Bridge.Call(() => Inner.UnscheduleJob(new Q3.TriggerKey(triggerName, Bridge.Group(groupName))));
        }

        public void PauseJob(string jobName, string groupName) { Bridge.Call(() => Inner.PauseJob(new Q3.JobKey(jobName, Bridge.Group(groupName)))); }
        public void ResumeJob(string jobName, string groupName) { Bridge.Call(() => Inner.ResumeJob(new Q3.JobKey(jobName, Bridge.Group(groupName)))); }
        public void PauseTrigger(string triggerName, string groupName) { Bridge.Call(() => Inner.PauseTrigger(new Q3.TriggerKey(triggerName, Bridge.Group(groupName)))); }
        public void ResumeTrigger(string triggerName, string groupName) { Bridge.Call(() => Inner.ResumeTrigger(new Q3.TriggerKey(triggerName, Bridge.Group(groupName)))); }
    }
}
