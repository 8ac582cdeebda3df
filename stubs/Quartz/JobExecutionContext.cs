// Stand-in for Quartz.NET 1.x: JobExecutionContext (written from this tree's callers).
namespace Quartz
{
    /// <summary>
    /// What a running job is given. The same object is listed by
    /// IScheduler.GetCurrentlyExecutingJobs while the job runs.
    /// </summary>
    public class JobExecutionContext
    {
        internal JobExecutionContext(IScheduler scheduler, JobDetail jobDetail, Trigger trigger, IJob jobInstance)
        {
            Scheduler = scheduler;
            JobDetail = jobDetail;
            Trigger = trigger;
            JobInstance = jobInstance;
            // Job data first, then trigger data over it.
            MergedJobDataMap = new JobDataMap();
            MergedJobDataMap.PutAll(jobDetail.JobDataMap);
            MergedJobDataMap.PutAll(trigger.JobDataMap);
        }

        public IScheduler Scheduler { get; private set; }
        public JobDetail JobDetail { get; private set; }
        public Trigger Trigger { get; private set; }
        public JobDataMap MergedJobDataMap { get; private set; }
        internal IJob JobInstance { get; private set; }
    }
}
