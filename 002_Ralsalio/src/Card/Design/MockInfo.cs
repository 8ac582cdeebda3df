/*
 * Builds a sample Info card from in-memory values. The constructor sets defaults, then attaches a
 * CardEx whose verification flags are fixed, whose links are a sample listing and business, and
 * whose related codes hold the listing's short code.
 */
#region Using Directives

using System.Collections.Generic;

using Ralsalio.Card.Items;
using Ralsalio.Web;

#endregion

namespace Ralsalio.Card.Design
{
    public class MockInfo : Info
    {
	    #region Constructors and Destructors

	    public MockInfo() 
	    {
		    Initialise();
            Build();

            // Listing and Business are already set here because field initializers run before any
            // constructor body.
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
                VerifiedTaxId = false,
                Links = new List<Base> { Listing, Business },
                Related = new List<string> { Listing.ShortCode }
            };

            GetRelated();
	    }

	    #endregion

	    #region Private Fields

	    private Listing Listing = new MockListing();

        private Business Business = new MockBusiness();

	    #endregion

	    #region Private Methods

	    private void Build() 
	    {
            
	    }

	    #endregion
    }
}
