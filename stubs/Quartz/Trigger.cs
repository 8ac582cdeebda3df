// Stand-in for Quartz.NET 1.x: Trigger, SimpleTrigger, the cron trigger of job files and
// TriggerState (written from this tree's callers; fired by Quartz 3.x triggers).
using System;

namespace Quartz
{
    /// <summary>
    /// When a job runs. JobName/JobGroup name the job it fires.
    /// </summary>
    public abstract class Trigger
    {
        internal Trigger(string name, string group)
        {
            Name = name;
            Group = group;
            JobDataMap = new JobDataMap();
        }

        public string Name { get; private set; }
        public string Group { get; private set; }
        public string JobName { get; set; }
        public string JobGroup { get; set; }
        public JobDataMap JobDataMap { get; set; }

        internal string Description { get; set; }
        internal DateTime StartTimeUtc { get; set; }
        internal DateTime? EndTimeUtc { get; set; }
        internal int MisfireInstruction { get; set; }

        /// <summary>
        /// A copy with the same name, group, job, schedule and its own copy of the data.
        /// </summary>
        public virtual object Clone()
        {
            var copy = (Trigger)MemberwiseClone();
            copy.JobDataMap = JobDataMap == null ? null : JobDataMap.Copy();
            return copy;
        }
    }

    /// <summary>
    /// Fires at a start time, then RepeatCount more times (-1: for ever) every RepeatInterval.
    /// </summary>
    public class SimpleTrigger : Trigger
    {
        public SimpleTrigger(string name, string group, DateTime startTimeUtc) : base(name, group)
        {
            StartTimeUtc = startTimeUtc;
        }

        public TimeSpan RepeatInterval { get; set; }
        internal int RepeatCount { get; set; }
    }

    /// <summary>
    /// A trigger of a job file with a cron expression.
    /// </summary>
    internal sealed class CronTrigger : Trigger
    {
        internal CronTrigger(string name, string group, string cronExpression) : base(name, group)
        {
            CronExpressionString = cronExpression;
        }

        internal string CronExpressionString { get; set; }
        internal TimeZoneInfo TimeZone { get; set; }
    }

    public enum TriggerState
    {
        None,
        Normal,
        Paused,
        Complete,
        Error,
        Blocked
    }
}
