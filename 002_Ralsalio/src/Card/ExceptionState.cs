namespace Ralsalio.Card
{
    /// <summary>
    /// Where the handling of a card's verification exception stands.
    /// </summary>
    public enum ExceptionState
    {
        None = 0,
        Working = 1,
        ReportSent = 2,
        ReportFailed = 3,
        Resolved = 4,
        InvalidCode = 5
    }
}
