namespace Ralsalio.Card
{
    /// <summary>
    /// Condition of an Info card's item; read from JSON by name (any case) and written in lower
    /// case.
    /// </summary>
    public enum InfoCondition
    {
        NotApplicable = 0,
        None = 1
    }
}
