namespace Ralsalio.Card
{
    /// <summary>
    /// How a property is offered; a number in card JSON, a name in the index.
    /// </summary>
    public enum SaleType
    {
        Unknown = 0,
        Sale = 1,
        Rent = 2,
        Auction = 3,
        SaleAndRent = 4
    }
}
