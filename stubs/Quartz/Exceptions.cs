// Stand-in for Quartz.NET 1.x: SchedulerException and JobExecutionException
// (written from this tree's callers).
using System;

namespace Quartz
{
    /// <summary>
    /// Any failure of the scheduler; Quartz 3.x failures are handed on as this type.
    /// </summary>
    public class SchedulerException : Exception
    {
        public SchedulerException(string msg) : base(msg) { }
        internal SchedulerException(string msg, Exception cause) : base(msg, cause) { }
    }

    /// <summary>
    /// Thrown by a job to tell the scheduler that its execution failed.
    /// </summary>
    public class JobExecutionException : SchedulerException
    {
        public JobExecutionException(string msg) : base(msg) { }
    }
}
