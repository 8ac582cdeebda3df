// Stand-in for the "WPF SearchTextBox" control that 003's Tags editor names as local:SearchTextBox (its
// SearchMode enum is carried in 003_RalsalioControls/src/Enums.cs). Written from the callers in this tree:
// a text box with a SearchMode and a bubbling Search event.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls
{
	/// <summary>
	/// A text box that raises Search. In Instant mode Search is raised on every change of the text; in
	/// Delayed mode it waits until the user presses Enter.
	/// </summary>
	public class SearchTextBox : TextBox
	{
		public static readonly DependencyProperty SearchModeProperty =
			DependencyProperty.Register("SearchMode", typeof(SearchMode), typeof(SearchTextBox), new PropertyMetadata(SearchMode.Instant));

		public SearchMode SearchMode
		{
			get { return (SearchMode)GetValue(SearchModeProperty); }
			set { SetValue(SearchModeProperty, value); }
		}

		public static readonly RoutedEvent SearchEvent =
			EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

		public event RoutedEventHandler Search
		{
			add { AddHandler(SearchEvent, value); }
			remove { RemoveHandler(SearchEvent, value); }
		}

		private void RaiseSearchEvent()
		{
			RaiseEvent(new RoutedEventArgs(SearchEvent, this));
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);

			if (SearchMode == SearchMode.Instant)
				RaiseSearchEvent();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Return && SearchMode == SearchMode.Delayed)
			{
				RaiseSearchEvent();
				e.Handled = true;
				return;
			}

			base.OnKeyDown(e);
		}
	}
}
