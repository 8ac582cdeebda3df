/*
 * Editor for a card's notes, bound through a BindingGroup to the card's Meta and watched by a
 * change Tracker. On load it hooks the parent window's Closing event so unsaved notes prompt the
 * user, and it unhooks that event on unload. Saving commits the binding group, writes Meta when it
 * is dirty, then reopens editing. Cancelling discards the edit and reopens it. The NotesComplete
 * command drives both paths, re-raises itself on the parent, and for close actions asks the view
 * model to hide the pane.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsalio.Card;
using Ralsalio.Sql;
using ObsaVo.DirtyChecking;

namespace Ralsalio.Controls
{
	public partial class Notes : UserControl, IDynamicControl
	{
		private Window ParentWindow;
		public CardControlViewModel CardControlViewModel
		{
			get;
			private set;
		}

		public Base Base
		{
			get;
			set;
		}

		public Meta Meta
		{
			get;
			set;
		}

		public bool Dirty
		{
			// Dirty comes only from the Tracker, which AcceptChanges resets after each save or
			// cancel.
			get			{ return this.Tracker.IsChanged; }
		}

		public Notes()
		{
			this.InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (!WpfUtil.IsInDesignMode)
			{
				this.Initialise();
				this.ParentWindow = WpfUtil.FindParentByType(typeof(Window), this) as Window;

				if (this.ParentWindow != null)
					this.ParentWindow.Closing += this.ParentWindow_Closing;
			}

			// Cancelling and then beginning a fresh edit on load gives the binding group a clean
			// starting point to cancel back to.
			this.CancelEdit();
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			if (this.ParentWindow != null)
				this.ParentWindow.Closing -= this.ParentWindow_Closing;
		}

		private void ParentWindow_Closing(object sender, CancelEventArgs e)
		{
			// Setting Cancel keeps the window open when the user chooses Cancel in the save
			// prompt.
			if (!this.DynamicControlReady())
				e.Cancel = true;
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.DataContext is CardControlViewModel)
			{
				this.CardControlViewModel = this.DataContext as CardControlViewModel;
				this.Base = this.CardControlViewModel.Card;

				if (this.Base != null)
					this.Meta = this.Base.Meta;
			}
		}

		public bool DynamicControlReady()
		{
			if (this.Dirty)
			{
				var result =
					MessageBox.Show("Would you like to save changes to the Notes for this Card?\n\nClick Cancel to continue editing."
						, string.Format(this.Heading.ContentStringFormat, this.Heading.Content)
						, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

				// Yes saves and closes, and No discards; in both cases nothing is left pending, so
				// the method goes on to return true. Any other result, such as Cancel, returns
				// false.
				switch (result)
				{
					case MessageBoxResult.Yes:
						Commands.NotesComplete.Execute(TaskAction.SaveAndClose, this);
						break;
					case MessageBoxResult.No:
						Commands.NotesComplete.Execute(TaskAction.Cancel, this);
						break;
					default:
						return false;
				}
			}

			return true;
		}

		public void DynamicControlCleanUp(IInputElement Target)
		{
			Commands.ShowNotes.Execute(false, Target);
		}

		public void DynamicControlReset(DependencyObject Target)
		{
			foreach(var Visual in WpfUtil.FindVisualChildren<NotesPane>(Target))
				Commands.NotesShowing.Execute(true, Visual);
		}

		private void Initialise()
		{
		}

		private void CancelEdit()
		{
			this.BindingGroup.CancelEdit();
			this.Initialise();
			this.BindingGroup.BeginEdit();
		}

		public bool Save(RalsalioDatabase Database)
		{
			if (Database == null)
				throw new ArgumentNullException("Database");

			if (this.Meta == null)
				throw new InvalidOperationException("Meta is null!");

			// CommitEdit pushes the bound values into Meta before its Dirty flag is read.
			// BeginEdit afterwards reopens editing so later changes can still be cancelled.
			this.BindingGroup.CommitEdit();

			if (this.Meta.Dirty)
				this.Meta.Save(Database);

			this.BindingGroup.BeginEdit();
			return true;
		}

		public void AcceptChanges()
		{
			this.Tracker.AcceptChanges();
		}

		private void FocusNotes()
		{
			NotesTextBox.Focus();
			NotesTextBox.CaretIndex = NotesTextBox.Text.Length;
		}

		protected void AddTimestampToNotes()
		{
			var Timestamp = DateTime.Now;

			// A newline is added first only to non-blank text that lacks one, so each stamp starts
			// on its own line. For example, "Call back" becomes "Call back\r\n" followed by the
			// stamp and another newline.
			if (!NotesTextBox.Text.EndsWith("\r\n") && NotesTextBox.Text.Trim() != "")
				NotesTextBox.Text = string.Format("{0}\r\n", NotesTextBox.Text);

			NotesTextBox.Text = string.Format("{0}{1}\r\n", NotesTextBox.Text, Timestamp.ToString("dd/MM/yyyy h:mm tt"));
		}

		private void NotesComplete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!(e.Parameter is TaskAction))
				return;

			var Action = (TaskAction)e.Parameter;
			IInputElement Target = null;

			// Forwarding the command to the parent lets elements outside this control react. With
			// no input-element parent, Target stays null.
			if (this.Parent is IInputElement)
				Target = this.Parent as IInputElement;

			switch (Action)
			{
				case TaskAction.Save:
				case TaskAction.SaveAndClose:
					if (!this.Save(SqlUtil.SharedDatabase))
						return;

					// Accepting changes after the save clears Dirty, so closing the window will
					// not prompt again.
					this.Tracker.AcceptChanges();
					Commands.NotesComplete.Execute(Action, Target);
					Commands.HaveMeta.Execute(this.Base.Meta, Target);
					break;
				case TaskAction.Cancel:
					this.CancelEdit();
					this.Tracker.AcceptChanges();
					Commands.NotesComplete.Execute(Action, Target);
					break;
			}

			// Only closing actions hide the pane; a plain Save leaves the notes open for more
			// editing.
			if (Action == TaskAction.Cancel || Action == TaskAction.SaveAndClose)
				this.CardControlViewModel.ShowNoneCommand.Execute(null);
		}

		private void InsertTimestamp_Click(object sender, RoutedEventArgs e)
		{
			this.AddTimestampToNotes();
			this.FocusNotes();
		}

		private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.Initialise();
			this.Tracker.AcceptChanges();
		}
	}
}
