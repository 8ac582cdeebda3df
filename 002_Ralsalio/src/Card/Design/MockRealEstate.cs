/*
 * Builds a RealEstate with fixed verification data: Initialise resets inherited state and Build
 * does nothing. A CardEx is then attached that copies ShortCode, CardVersion and CardType, with
 * four checks marked verified and two not.
 */
using Newtonsoft.Json.Linq;

namespace Ralsalio.Card.Design
{
    public class MockRealEstate : RealEstate
    {
        private void Build()
        {
        }

        public MockRealEstate()
        {
            Initialise();
            Build();

            CardEx = new CardEx()
            {
                ShortCode = ShortCode,
                CardVersion = CardVersion,
                CardType = CardType,
                VerifiedChecksum = true,
                VerifiedThirtyDays = true,
                VerifiedPayment = true,
                VerifiedSms = true,
                VerifiedLetterHead = false,
                VerifiedTaxId = false
            };
        }
    }
}
