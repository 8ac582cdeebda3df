using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls
{
	/// <summary>
	/// Interaction logic for NotesPane.xaml
	/// </summary>
	public partial class NotesPane : UserControl
	{
		/// <summary>
		/// Registered with a null default, so the jump target is unset until a caller assigns one.
		/// </summary>
		public static readonly DependencyProperty TopJumpToProperty =
			DependencyProperty.Register("TopJumpTo", typeof(IInputElement), typeof(NotesPane), new UIPropertyMetadata(null));

		/// <summary>
		/// Gets or sets a value that indicates a UI element that the Button jumps to when clicked.
		/// </summary>
		public IInputElement TopJumpTo
		{
			get
			{
				return (IInputElement)this.GetValue(NotesPane.TopJumpToProperty);
			}

			set
			{
				this.SetValue(NotesPane.TopJumpToProperty, value);
			}
		}

		public NotesPane()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Sets the edit toggle from the NotesShowing parameter. A missing or non-bool parameter
		/// leaves the toggle as it is.
		/// </summary>
		private void NotesShowing_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!(e.Parameter is bool))
				return;

			this.EditButton.IsChecked = (bool)e.Parameter;
		}
	}
}
