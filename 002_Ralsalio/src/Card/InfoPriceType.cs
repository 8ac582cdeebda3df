namespace Ralsalio.Card
{
    /// <summary>
    /// Price kind of an Info card; read from JSON by name (any case) and written in lower case.
    /// </summary>
    public enum InfoPriceType
    {
        NotApplicable = 0,
        None = 1,
        NA = 2,
        Amount = 3,
        Exact = 4,
        Maximum = 5,
        Negotiable = 6,
        Quote = 7,
        Bargain = 8
    }
}
