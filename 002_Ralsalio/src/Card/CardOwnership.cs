using System;

namespace Ralsalio.Card
{
    /// <summary>
    /// Whose card it is; stored and searched by name ("owned" is the term own cards are found by).
    /// My, Other and Any are the names the search filters use for Owned, Collected and Both; Both
    /// (Any) means no ownership filter. Each alias is declared before its main name: with two names
    /// for one value Mono's ToString gives the later one, so the main name is written.
    /// </summary>
    [Flags]
    public enum CardOwnership
    {
        None = 0,
        My = 1,
        Owned = 1,
        Other = 2,
        Collected = 2,
        Any = 3,
        Both = Owned | Collected
    }
}
