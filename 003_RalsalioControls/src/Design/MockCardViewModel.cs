/*
 * Design-time view models: each builds a CardViewModel on a fresh Messenger and preloads one mock
 * card type.
 */
using Ralsalio.Card.Design;
using MvvmFoundation.Wpf;

namespace Ralsalio.Controls.Design
{
	public class MockBusinessViewModel: CardViewModel
	{
		public MockBusinessViewModel(): base(new Messenger())
		{
			Card = new MockBusiness();
		}
	}
	
	public class MockListingViewModel: CardViewModel
	{
		public MockListingViewModel(): base(new Messenger())
		{
			Card = new MockListing();
		}
	}

	public class MockInfoViewModel: CardViewModel
	{
		public MockInfoViewModel(): base(new Messenger())
		{
			Card = new MockInfo();
		}
	}
}
