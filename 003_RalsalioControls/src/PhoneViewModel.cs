/*
 * Pairs a card with one of its phone entries so a view can bind to both; the constructor sets them
 * once, and the private setters raise change notices only when the value differs.
 */
using Ralsalio.Card;
using Ralsalio.Card.Items;

namespace Ralsalio.Controls
	{
	public class PhoneViewModel : BaseViewModel {
		#region Fields
		
		private Base mCard;
		private Ralsalio.Card.Items.Phone mPhone;
		
		#endregion Fields
		
		#region Properties
		
		public Base Card
			{
			get
				{
				return mCard;
				}
			private set
				{
				if (value != mCard)
					{
					mCard = value;
					RaisePropertyChanged("Card");
					}
				}
			}
			
		public Ralsalio.Card.Items.Phone Phone
			{
			get
				{
				return mPhone;
				}
			private set
				{
				if (value != mPhone)
					{
					mPhone = value;
					RaisePropertyChanged("Phone");
					}
				}
			}
			
		#endregion Properties
		
		#region Construction
		
		public PhoneViewModel (Base Card, Ralsalio.Card.Items.Phone Phone)
			{
			this.Card = Card;
			this.Phone = Phone;
			}
			
		#endregion Construction
		}
	}
