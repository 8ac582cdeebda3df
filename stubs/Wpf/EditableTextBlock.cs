// Stand-in for Borgstrup's EditableTextBlock (a CodeProject control that 003's Tags editor names as
// etb:EditableTextBlock). Written from the callers in this tree: a text block whose Text can be edited in
// place once IsInEditMode is set.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Borgstrup.EditableTextBlock
{
	/// <summary>
	/// Shows Text in a TextBlock. Setting IsInEditMode swaps in a TextBox holding the text; Enter or
	/// leaving the box writes the edited text back to Text, Escape drops the edit. Text binds two-way by
	/// default.
	/// </summary>
	public class EditableTextBlock : UserControl
	{
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty IsEditableProperty =
			DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));

		public bool IsEditable
		{
			get { return (bool)GetValue(IsEditableProperty); }
			set { SetValue(IsEditableProperty, value); }
		}

		public static readonly DependencyProperty IsInEditModeProperty =
			DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock),
				new PropertyMetadata(false, (d, e) => ((EditableTextBlock)d).OnIsInEditModeChanged((bool)e.NewValue)));

		public bool IsInEditMode
		{
			get { return (bool)GetValue(IsInEditModeProperty); }
			set { SetValue(IsInEditModeProperty, value); }
		}

		private readonly TextBlock Block = new TextBlock();

		private readonly TextBox Editor = new TextBox();

		private bool Cancelled;

		public EditableTextBlock()
		{
			Block.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
			Editor.Visibility = Visibility.Collapsed;
			Editor.KeyDown += Editor_KeyDown;
			Editor.LostKeyboardFocus += Editor_LostKeyboardFocus;

			var grid = new Grid();
			grid.Children.Add(Block);
			grid.Children.Add(Editor);
			Content = grid;
		}

		private void OnIsInEditModeChanged(bool Editing)
		{
			if (Editing && !IsEditable)
			{
				IsInEditMode = false;
				return;
			}

			if (Editing)
			{
				Cancelled = false;
				Editor.Text = Text;
				Block.Visibility = Visibility.Collapsed;
				Editor.Visibility = Visibility.Visible;
				// The box is focused once it has been laid out, so typing goes straight into it.
				Dispatcher.BeginInvoke(new System.Action(() =>
				{
					Editor.Focus();
					Keyboard.Focus(Editor);
					Editor.SelectAll();
				}), System.Windows.Threading.DispatcherPriority.Input);
			}
			else
			{
				if (!Cancelled && Editor.Visibility == Visibility.Visible && Editor.Text != Text)
				{
					Text = Editor.Text;
					// Pushes the new name to the bound source at once.
					var expression = GetBindingExpression(TextProperty);
					if (expression != null)
						expression.UpdateSource();
				}
				Editor.Visibility = Visibility.Collapsed;
				Block.Visibility = Visibility.Visible;
			}
		}

		private void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				IsInEditMode = false;
				e.Handled = true;
			}
			else if (e.Key == Key.Escape)
			{
				Cancelled = true;
				IsInEditMode = false;
				e.Handled = true;
			}
		}

		private void Editor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			IsInEditMode = false;
		}
	}
}
