namespace Ralsalio
{
    /// <summary>
    /// State of a QuartzScheduler as its Status reports it. None: no scheduler state known yet.
    /// </summary>
    public enum QuartzSchedulerStatus
    {
        None,
        Unknown,
        Shutdown,
        Started,
        Paused
    }
}
