// Stand-in for Quartz.NET 1.x: JobRunShell, which runs one execution of a 1.x job inside a
// Quartz 3.x job (Quartz 3.x gives the thread, the trigger and the stored job data).
extern alias Quartz3;

using System;
using System.Threading.Tasks;
using Q3 = Quartz3::Quartz;

namespace Quartz.Core
{
    /// <summary>
    /// Runs one execution: makes a new instance of the 1.x job class, gives it a
    /// JobExecutionContext (listed as executing while it runs) and, for an IStatefulJob, hands
    /// the JobDetail data back to Quartz 3.x to keep for the next run.
    /// </summary>
    public sealed class JobRunShell
    {
        private JobRunShell() { }

        internal static void Run(Type jobType, Q3.IJobExecutionContext quartz3)
        {
            var scheduler = Impl.StdScheduler.For(quartz3.Scheduler);
            var jobDetail = Bridge.FromQuartz3(quartz3.JobDetail);
            var trigger = Bridge.FromQuartz3(quartz3.Trigger);
            var job = (IJob)Activator.CreateInstance(jobType);
            var context = new JobExecutionContext(scheduler, jobDetail, trigger, job);

            scheduler.Began(context);
            try
            {
                job.Execute(context);
            }
            finally
            {
                scheduler.Ended(context);
                if (jobDetail.Stateful)
                {
                    // Quartz 3.x stores this map after the run (PersistJobDataAfterExecution).
                    var data = quartz3.JobDetail.JobDataMap;
                    data.Clear();
                    if (jobDetail.JobDataMap != null) { foreach (var entry in jobDetail.JobDataMap.Entries) { data.Put(entry.Key, entry.Value); } }
                }
            }
        }
    }

    /// <summary>
    /// The Quartz 3.x job of a 1.x job class T.
    /// </summary>
    internal class JobShell<T> : Q3.IJob where T : IJob
    {
        public Task Execute(Q3.IJobExecutionContext context)
        {
            JobRunShell.Run(typeof(T), context);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The Quartz 3.x job of a 1.x IStatefulJob T: never runs twice at once, keeps its data.
    /// </summary>
    [Q3.DisallowConcurrentExecution]
    [Q3.PersistJobDataAfterExecution]
    internal class StatefulJobShell<T> : JobShell<T> where T : IJob
    {
    }
}
