// Stand-in for Quartz.NET 1.x: JobDetail (written from this tree's callers).
using System;

namespace Quartz
{
    /// <summary>
    /// A job as the scheduler stores it: name, group, job class and data.
    /// </summary>
    public class JobDetail
    {
        public JobDetail(string name, string group, Type jobType)
        {
            Name = name;
            Group = group;
            JobType = jobType;
            JobDataMap = new JobDataMap();
        }

        public string Name { get; private set; }
        public string Group { get; private set; }
        internal Type JobType { get; private set; }
        internal bool Durable { get; set; }
        internal bool RequestsRecovery { get; set; }
        internal string Description { get; set; }

        public JobDataMap JobDataMap { get; set; }

        /// <summary>
        /// True when the job class is an IStatefulJob.
        /// </summary>
        public bool Stateful { get { return JobType != null && typeof(IStatefulJob).IsAssignableFrom(JobType); } }
    }
}
