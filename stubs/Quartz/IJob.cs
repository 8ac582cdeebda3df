// Stand-in for Quartz.NET 1.x: the job interfaces IJob, IStatefulJob and IInterruptableJob
// (written from this tree's callers; runs on Quartz 3.x through Quartz.Core.JobRunShell).
namespace Quartz
{
    /// <summary>
    /// A job the scheduler runs. A new instance (public parameterless constructor) is made for
    /// every execution.
    /// </summary>
    public interface IJob
    {
        void Execute(JobExecutionContext context);
    }

    /// <summary>
    /// Marks a job whose JobDetail.JobDataMap is kept between runs and which never runs twice at
    /// the same time.
    /// </summary>
    public interface IStatefulJob : IJob
    {
    }

    /// <summary>
    /// A job that IScheduler.Interrupt can ask to stop.
    /// </summary>
    public interface IInterruptableJob : IJob
    {
        void Interrupt();
    }
}
