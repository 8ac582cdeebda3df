/*
 * User control for a condensed business card that exposes a bubbling ShowSummary routed event.
 * Handlers attached through the CLR event are stored by WPF's routed-event system, so ancestors
 * can listen for the same event.
 */
using System.Windows;
using System.Windows.Controls;
using Ralsalio.Card;
using Ralsalio.Sql;
using Binding = System.Windows.Data.Binding;
using Grid = System.Windows.Controls.Grid;

namespace Ralsalio.Controls
{
	/// <summary>
	/// Interaction logic for BusinessCondensed.xaml
	/// </summary>
	public partial class BusinessCondensed : UserControl
	{
		/// <summary>
		/// Bubble routing lets any ancestor element handle the event once it is raised inside this
		/// control.
		/// </summary>
		public static readonly RoutedEvent ShowSummaryEvent = EventManager.RegisterRoutedEvent(
			"ShowSummaryEvent", RoutingStrategy.Bubble, typeof(CardEventHandler), typeof(BusinessCondensed));

		// Provide CLR accessors for the event
		public event CardEventHandler ShowSummary
		{
			add 
			{
				this.AddHandler(BusinessCondensed.ShowSummaryEvent, value);
			}
			remove
			{
				this.RemoveHandler(BusinessCondensed.ShowSummaryEvent, value);
			}
		} 

		public BusinessCondensed()
		{
			this.InitializeComponent();
		}
	}
}
