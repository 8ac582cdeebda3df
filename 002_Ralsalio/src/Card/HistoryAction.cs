namespace Ralsalio.Card
{
    /// <summary>
    /// What happened to a card on download; stored by name in the History table and the index.
    /// </summary>
    public enum HistoryAction
    {
        None = 0,
        Inserted = 1,
        Generated = 2,
        Updated = 3,
        Reset = 4,
        StockReset = 5,
        Deleted = 6
    }
}
