/*
 * Carries one CardEx instance as an event payload, fixed at construction.
 */
namespace Ralsalio.Controls
{
    public class CardExEventArgs
    {
        public Ralsalio.Card.CardEx CardEx { get; private set; }

        public CardExEventArgs(Ralsalio.Card.CardEx CardEx)
        {
            this.CardEx = CardEx;
        }
    }
}
