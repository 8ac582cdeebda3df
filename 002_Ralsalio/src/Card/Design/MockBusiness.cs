/*
 * Builds a test business whose card copies its code, version and type, with every verification
 * flag set true.
 */
namespace Ralsalio.Card.Design
{
    public class MockBusiness : Business
    {
        void Build()
        {
        }

        public MockBusiness()
        {
            Initialise();
            Build();
            // Created after Initialise and Build, so the copied ShortCode, CardVersion and
            // CardType hold their values as of that point.
            CardEx = new CardEx { ShortCode = ShortCode, CardVersion = CardVersion, CardType=CardType, VerifiedChecksum = true, VerifiedThirtyDays = true, VerifiedPayment = true, VerifiedSms = true, VerifiedLetterHead = true, VerifiedTaxId = true };
        }
    }
}
