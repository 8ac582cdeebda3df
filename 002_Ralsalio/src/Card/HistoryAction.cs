namespace Ralsalio.Card
{
    /// <summary>
    /// What happened to a card on download; stored by name in the History table and the index. StockReset is the
    /// name the card view model reads for the Reset that GrabAction records.
    /// </summary>
    public enum HistoryAction
    {
        None = 0,
        Inserted = 1,
        Generated = 2,
        Updated = 3,
        Reset = 4,
        StockReset = Reset,
        Deleted = 6
    }
}
