namespace Ralsalio.Scheduler.Jobs
{
    /// <summary>
    /// A Quartz job of this product. Job classes list it beside Base; it adds nothing to
    /// Quartz.IJob.
    /// </summary>
    public interface IJob : Quartz.IJob
    {
    }
}
