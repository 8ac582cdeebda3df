/*
 * Loads a Listing from a bundled resource. The text is parsed, and the first card found, if any,
 * is copied in through its document form; with no card, the state set by Initialise stays.
 */
using Newtonsoft.Json.Linq;

namespace Ralsalio.Card.Design
{
    public class MockWelcomeToRalsalio : Listing
    {
        public MockWelcomeToRalsalio()
        {
            Initialise();

            string CardString = WpfUtil.ReadResource("Resources/Welcome to Ralsalio.astr");
            Base Card = CardUtil.FirstCardFromString(CardString);

            if (Card != null)
            {
                FromDocument(Card.ToDocument());
            }
        }
    }
}
