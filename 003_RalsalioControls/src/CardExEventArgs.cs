namespace Ralsalio.Controls
{
    /// <summary>
    /// Carries one CardEx, fixed when the object is constructed.
    /// </summary>
    public class CardExEventArgs
    {
        public Card.CardEx CardEx { get; private set; }

        public CardExEventArgs(Card.CardEx CardEx)
        {
            this.CardEx = CardEx;
        }
    }
}
