/*
 * Creates a sample listing with reset fields and a verification record in which only the checksum
 * and thirty-day checks pass; the payment, SMS, letterhead and tax id checks stay false.
 */
#region Using Directives


using Ralsalio.Card.Items;

#endregion

namespace Ralsalio.Card.Design
{
    public class MockListing : Listing
    {
        public MockListing() : base()
        {
            Initialise();
            Build();

            CardEx = new CardEx
            {
                ShortCode = ShortCode,
                CardVersion = CardVersion,
                CardType = CardType,
                VerifiedChecksum = true,
                VerifiedThirtyDays = true,
                VerifiedPayment = false,
                VerifiedSms = false,
                VerifiedLetterHead = false,
                VerifiedTaxId = false
            };
        }

        private void Build()
        {
        }
    }
}
