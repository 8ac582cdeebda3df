/*
 * Hosts the editor for a card's task: it takes a CardViewModel from its DataContext, shows either
 * the Edit or the Reminder layout, and keeps the start, due and reminder dates and the action list
 * consistent while the user edits. Edits run inside the control's BindingGroup: BeginEdit opens a
 * session, CommitEdit pushes control values into the card's Meta before Save or Delete, CancelEdit
 * reverts them, and each path opens a new session afterwards. Completion arrives as the
 * TaskComplete command carrying a TaskAction; the handler saves, deletes or cancels, accepts the
 * Tracker's changes, then re-raises TaskComplete and HaveMeta on the parent. A parent window's
 * Closing is routed through DynamicControlReady, which offers to save when the Tracker reports
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsalio;
using Ralsalio.Sql;
using ObsaVo.DirtyChecking;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for Task.xaml
    /// </summary>
    public partial class Task : UserControl, IDynamicControl
    {
        /// <summary>
        /// Set by Initialise while it moves WhenComboBox back to index 0, so
        /// WhenComboBox_SelectionChanged ignores that change and does not overwrite the dates.
        /// </summary>
        private bool CalledByCode;
        /// <summary>
        /// Set after the first load so the layout, title and time list are built once; a second
        /// Loaded event would otherwise add all 48 time entries again.
        /// </summary>
        private bool IsCached;
        /// <summary>
        /// Only set when the control sits inside a Window; its Closing event is hooked on load and
        /// unhooked on unload.
        /// </summary>
        private Window ParentWindow;
        /// <summary>
        /// The last non-custom action item, restored when a custom entry is abandoned with Escape
        /// or left as the "Custom" text.
        /// </summary>
        private object PreviouslySelectedAction;
        /// <summary>
        /// Edit unless the host sets Reminder before the first load, which is when the layout is
        /// chosen.
        /// </summary>
        private CallingContextEnum mCallingContext = CallingContextEnum.Edit;

        /// <summary>The card view model data</summary>
        public CardViewModel CardViewModel { get; private set; }

        /// <summary>
        /// Reads as "{Prefix} Task - {card name}", e.g. "Edit Task - Smith"; with no card the name
        /// part is empty, and Prefix stays null until the first load finds a card with Meta.
        /// </summary>
        public string Title
        {
            get
            {
                string Card = "";
                if (CardViewModel.Card != null) { Card = CardViewModel.Card.NameDisplay; }
                return string.Format("{0} Task - {1}", Prefix, Card);
            }
        }

        private string Prefix { get; set; }

        /// <summary>
        /// Whether the task control was opened via Edit Task or Reminder.
        /// </summary>
        public CallingContextEnum CallingContext
        {
            get { return mCallingContext; }
            set { mCallingContext = value; }
        }

        /// <summary>
        /// Reports whether the Tracker has seen changes since its last AcceptChanges, not whether
        /// the Meta object is dirty.
        /// </summary>
        public bool Dirty
        {
            get { return Tracker.IsChanged; }
        }

        /// <summary>Current mode of zoom if set in the view.</summary>
        public double Zoom { get; set; }

        /// <summary>Current mode of zoom if set in the view.</summary>
        public ZoomMode ZoomMode { get; set; }

        #region Sub Classes and Enums

        /// <summary>
        /// Chosen by the host; Edit hides the reminder row and the top delete button, Reminder
        /// hides the edit row and shows the delete button.
        /// </summary>
        public enum CallingContextEnum { Edit = 1, Reminder = 2}
        #endregion

        #region Constructors & Close
        public Task() { InitializeComponent(); }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Builds the layout once, then on every load re-reads the reminder state, hooks a parent
        /// window and reverts any pending binding edits.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (WpfUtil.IsInDesignMode == false)
            {
                // The branch below runs only on the first load because IsCached is set at its end.
                if (IsCached == false)
                {
                    //Show only what's needed
                    switch (CallingContext)
                    {
                        case CallingContextEnum.Edit:
                            DeleteTop.Visibility = Visibility.Collapsed;
                            ReminderRow.Height = new GridLength(0);
                            break;
                        case CallingContextEnum.Reminder:
                            DeleteTop.Visibility = Visibility.Visible;
                            EditRow.Height = new GridLength(0);
                            break;
                    }
                    //Sort out the title
                    if (CardViewModel.Card != null && CardViewModel.Card.Meta != null)
                    {
                        // "Edit" when the card already has a task or the control was opened as a
                        // reminder; otherwise "Create".
                        if (CardViewModel.Card.Meta.IsTaskEmpty == false ||
                            CallingContext == CallingContextEnum.Reminder) { Prefix = "Edit"; }
                        else { Prefix = "Create"; }
                    }
                    // The heading is set once here, so a later card change does not update it.
                    Heading.Content = Title;
                    CreateTimeList();
                    IsCached = true;
                }

                //Requery on every load
                Initialise();

                //Find the parent window if there is one. This signals a new window edit not a drop down
                ParentWindow = WpfUtil.FindParentByType(typeof(Window), this) as Window;
                // A parent Window means the control was opened in its own window; then closing the
                // window must pass the save prompt.
                if (ParentWindow != null)
                {
                    // Paired with the removal in UserControl_Unloaded so repeated load and unload
                    // cycles do not stack handlers.
                    ParentWindow.Closing += ParentWindow_Closing;
                }
            }
            // Runs on every load, also in design mode, so each showing starts from the stored
            // values with a fresh binding session.
            CancelEdit();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //Clean up
            if (ParentWindow != null) { ParentWindow.Closing -= ParentWindow_Closing; }
        }

        /// <summary>
        /// Keeps the window open when the user picks Cancel in the save prompt.
        /// </summary>
        private void ParentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!DynamicControlReady()) { e.Cancel = true; }
        }

        /// <summary>
        /// Ignores a DataContext that is not a CardViewModel, leaving the previous view model in
        /// place.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CardViewModel)
            {
                this.CardViewModel = this.DataContext as CardViewModel;
            }
        }
        #endregion

        #region DynamicControl methods

        /// <summary>
        /// Gets whether the control is ready. If the control is dirty then the user is asked whether to save the data.
        /// </summary>
        public bool DynamicControlReady()
        {
            // Not dirty means nothing to ask, so the method returns true at once.
            if (Dirty)
            {
                var _result = MessageBox.Show("Would you like to save changes for this Task?\n\nClick Cancel to continue editing.", Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (_result)
                {
                    case MessageBoxResult.Yes:
                        // Runs the same path as the Save and Close button, through
                        // TaskComplete_Executed.
                        Commands.TaskComplete.Execute(TaskAction.SaveAndClose, this);
                        break;
                    case MessageBoxResult.No:
                        // Discards the edits through the Cancel path, after which the host may
                        // proceed.
                        Commands.TaskComplete.Execute(TaskAction.Cancel, this);
                        break;
                    // Cancel or closing the message box keeps editing, so the caller must not
                    // close or switch away.
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Executes ShowTask with false on the given target so the host closes the editing pane.
        /// </summary>
        public void DynamicControlCleanUp(IInputElement Target)
        {
            //Close the editing pane
            Commands.ShowTask.Execute(false, Target);
        }

        public void DynamicControlReset(DependencyObject Target)
        {
            //Required by interface but no actions.
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Puts the non-bound controls back in step with Meta: the reminder box shows whether a
        /// reminder is stored and the When picker returns to its prompt.
        /// </summary>
        private void Initialise()
        {
            // Suppresses the date presets that WhenComboBox_SelectionChanged would otherwise apply
            // for the index change below.
            this.CalledByCode = true;

            //Reminder
            this.Reminder.IsChecked = this.CardViewModel.Card.Meta.TaskReminder == null ? false : true;

            // Index 0 is the "select..." prompt, which triggers no date preset.
            this.WhenComboBox.SelectedIndex = 0;

            this.CalledByCode = false;
        }

        /// <summary>
        /// Fills the time picker with 48 half-hour entries from "12:00 AM" to "11:30 PM"; the hour
        /// 12 is added outside the loops because 12-hour time labels midnight and noon as 12, not
        /// 0.
        /// </summary>
        private void CreateTimeList()
        {
            TimeComboBox.Items.Add("12:00 AM");
            TimeComboBox.Items.Add("12:30 AM");

            for (int i = 1; i < 12; i++)
            {
                TimeComboBox.Items.Add(i + ":00 AM");
                TimeComboBox.Items.Add(i + ":30 AM");
            }

            TimeComboBox.Items.Add("12:00 PM");
            TimeComboBox.Items.Add("12:30 PM");

            for (int i = 1; i < 12; i++)
            {
                TimeComboBox.Items.Add(i + ":00 PM");
                TimeComboBox.Items.Add(i + ":30 PM");
            }
        }

        /// <summary>
        /// Commits the bindings into Meta and persists it only if Meta reports changes; throws
        /// ArgumentNullException on a null Database and otherwise always returns true.
        /// </summary>
        public bool Save(RalsalioDatabase Database)
        {
            if (Database == null) { throw new ArgumentNullException("Database"); }
            if (CardViewModel.Card != null && CardViewModel.Card.Meta != null)
            {
                // Pushes the current control values into Meta so the dirty check and the null
                // filling below see them.
                this.BindingGroup.CommitEdit();

                //Clean up reminder
                if (CardViewModel.Card.Meta.TaskReminder != null &&
                    Reminder.IsChecked == false && Reminder.IsChecked != null)
                {
                    // Only an explicit unchecked state drops the stored reminder; an indeterminate
                    // (null) check box leaves it alone.
                    CardViewModel.Card.Meta.TaskReminder = null;
                }

                //Is Dirty?
                if (CardViewModel.Card.Meta.Dirty)
                {
                    //Fill nulls
                    if (CardViewModel.Card.Meta.TaskPriority == null)
                    {
                        // Fills a missing priority from the combo box; int.Parse throws if the
                        // selected value is null or not a whole-number string.
                        CardViewModel.Card.Meta.TaskPriority = int.Parse((string)PriorityComboBox.SelectedValue);
                    }
                    if (CardViewModel.Card.Meta.TaskAction == null)
                    {
                        // The combo text also covers a custom action typed by the user.
                        CardViewModel.Card.Meta.TaskAction = ActionComboBox.Text;
                    }
                    if (CardViewModel.Card.Meta.TaskStartDate == null)
                    {
                        CardViewModel.Card.Meta.TaskStartDate = StartDatePicker.SelectedDate;
                    }
                    if (CardViewModel.Card.Meta.TaskDueDate == null)
                    {
                        CardViewModel.Card.Meta.TaskDueDate = DueDatePicker.SelectedDate;
                    }

                    //Persist the changes
                    CardViewModel.Card.Meta.TaskSave();
                    // The write goes to SqlUtil.SharedDatabase; the Database argument is only
                    // checked for null.
                    CardViewModel.Card.Meta.Save(SqlUtil.SharedDatabase);
                }

                // Opens a new binding session so later CancelEdit or CommitEdit calls have one to
                // act on.
                this.BindingGroup.BeginEdit();
            }
            return true;
        }

        /// <summary>
        /// Removes the task and metadata.
        /// </summary>
        /// <param name="Database">The database instance.</param>
        /// <returns>True if successful.</returns>
        public bool Delete(RalsalioDatabase Database)
        {
            // Returns false without prompting when there is no card or Meta, and when the user
            // answers No.
            if (CardViewModel.Card != null && CardViewModel.Card.Meta != null)
            {
                if (MessageBox.Show(string.Format("Are you sure you want to delete the task for {0}?",
                    CardViewModel.Card.NameDisplay), string.Format("{0} - Delete Task", CardViewModel.Card.NameDisplay),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Commits pending bindings first so the delete and save work on the current
                    // Meta rather than leaving an open edit session.
                    this.BindingGroup.CommitEdit();
                    CardViewModel.Card.Meta.TaskDelete();
                    CardViewModel.Card.Meta.Save(SqlUtil.SharedDatabase);
                    // Resets the reminder box and When picker, since the task they showed is gone.
                    Initialise();
                    this.BindingGroup.BeginEdit();
                    return true;
                }
            }
            return false;
        }

        public void Cancel()
        {
            CancelEdit();
        }

        /// <summary>
        /// Reverts all bound fields to Meta's values, resets the non-bound controls, then opens a
        /// new session for further edits.
        /// </summary>
        private void CancelEdit()
        {
            this.BindingGroup.CancelEdit();
            Initialise();
            this.BindingGroup.BeginEdit();
        }

        /// <summary>
        /// Prefills the reminder with the due date, or today when no due date is set, at the
        /// current time plus five minutes; at 14:20 with a due date set, it gives that date at
        /// 14:25 and the text "2:25 PM".
        /// </summary>
        private void SetReminder()
        {
            DateTime StartDate = System.DateTime.Now.Date;
            if (this.DueDatePicker.SelectedDate != null) { StartDate = ((DateTime)this.DueDatePicker.SelectedDate).Date; }
            // Adds the current time of day to a midnight date, so the result keeps the chosen day
            // and today's clock time.
            StartDate = StartDate + System.DateTime.Now.TimeOfDay.Add(new TimeSpan(0, 5, 0));
            this.ReminderDatePicker.SelectedDate = StartDate;
            // The text is written directly, so it can be a time that is not one of the half-hour
            // entries.
            this.TimeComboBox.Text = ((DateTime)StartDate).ToString("h:mm tt");
        }

        #region Property Tracking
        // Calling this method will commit the changes made to the current or default 
        // instance of ObsaVo.DirtyChecking.Tracker
        //
        // Use this method resets the tracker from a save (after you've persisted the changes externally)
        public void AcceptChanges()
        {
            this.Tracker.AcceptChanges();
        }
        #endregion
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles the completion command for this control, acts on Save, SaveAndClose, Delete or
        /// Cancel, and then forwards the same action to the parent so outer handlers can react.
        /// </summary>
        private void TaskComplete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Any parameter that is not a TaskAction is ignored.
            if (e.Parameter is TaskAction == false) { return; }

            //Trigger various events based upon the button clicked
            TaskAction TaskAction = (TaskAction)e.Parameter;
            IInputElement ElementSender = null;
            // Falls back to null when the parent is not an input element, so forwarded commands
            // get a null target.
            if (this.Parent is IInputElement) { ElementSender = this.Parent as IInputElement; }
            switch (TaskAction)
            {
                case TaskAction.Save:
                case TaskAction.SaveAndClose:
                    if (Save(SqlUtil.SharedDatabase) == false) { return; }
                    // Marks the saved state as the baseline so Dirty reports false and the
                    // window-closing prompt is not shown again.
                    this.Tracker.AcceptChanges();
                    // Re-raised on the parent, not on this control, so the host handles the
                    // outcome rather than this handler.
                    Commands.TaskComplete.Execute(TaskAction, ElementSender);
                    // Passes the updated Meta outward so the host can refresh what it shows for
                    // the card.
                    Commands.HaveMeta.Execute(this.CardViewModel.Card.Meta, ElementSender);
                    break;
                case TaskAction.Delete:
                    // A declined or impossible delete returns early, skipping the card update and
                    // pane closing below.
                    if (Delete(SqlUtil.SharedDatabase))
                    {
                        this.Tracker.AcceptChanges();
                        Commands.TaskComplete.Execute(TaskAction, ElementSender);
                        Commands.HaveMeta.Execute(this.CardViewModel.Card.Meta, ElementSender);
                    }
                    else { return; }
                    break;
                case TaskAction.Cancel:
                    // Reverting and accepting together leave the control showing stored values
                    // with Dirty false.
                    CancelEdit(); 
                    this.Tracker.AcceptChanges();
                    Commands.TaskComplete.Execute(TaskAction, ElementSender);
                    break;
            }
            // Save, SaveAndClose and Delete change stored data, so the card's short code is
            // broadcast as updated; Cancel changes nothing.
            if (TaskAction != TaskAction.Cancel)
            {
                Commands.CardsUpdated.Execute(new List<string> { this.CardViewModel.Card.ShortCode }, null);
            }
            // Plain Save keeps the pane open; every other action closes it, but only when the view
            // model is a CardControlViewModel.
            if (TaskAction == TaskAction.Cancel || TaskAction == TaskAction.SaveAndClose || 
                TaskAction == TaskAction.Delete)
            {
                if (this.CardViewModel is CardControlViewModel) 
                { (this.CardViewModel as CardControlViewModel).ShowNoneCommand.Execute(null); }
            }
        }

        /// <summary>
        /// Makes a stored custom action appear in the list and selects it when the list has no
        /// selection yet.
        /// </summary>
        private void ActionComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            //Create it in the list if it doesn't exist
            if (CardViewModel.Card.Meta != null && !string.IsNullOrEmpty(CardViewModel.Card.Meta.TaskAction))
            {
                ComboBoxItem cbiItem = ActionComboBox_CreateIfMissing(CardViewModel.Card.Meta.TaskAction);

                //Select it if nothing is selected
                if (cbiItem != null && ActionComboBox.SelectedIndex == -1)
                {
                    ActionComboBox.SelectedItem = cbiItem;
                }
            }
        }

        // The editable combobox doesn't open up like the uneditable one.
        // Consider it a bug in WPF.
        private void ActionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the combo is editable a custom entry is in progress, and its selection changes
            // are left to the text box handlers.
            if (ActionComboBox.IsEditable) { return; }

            //Ensure it's uneditable
            ActionComboBox.IsEditable = false;

            //Turn on editable when clicking "Custom"
            if (ActionComboBox.SelectedItem is ComboBoxItem)
            {
                ComboBoxItem cbiItem = ActionComboBox.SelectedItem as ComboBoxItem;
                // Any item whose text contains "custom" in any case opens free typing; other items
                // are remembered as the fallback for Cancel.
                if (cbiItem.Content.ToString().ToLower().Contains("custom"))
                {
                    ActionComboBox.IsEditable = true;

                    //Ensure it's editable, and then set the focus on the text box
                    WpfUtil.DoEvents();
                    // Found after DoEvents lets the template create the editable text box; if it
                    // is not found, the combo stays editable without handlers.
                    TextBox tbText = WpfUtil.FindChild<TextBox>(ActionComboBox, "PART_EditableTextBox");
                    if (tbText != null)
                    {
                        tbText.Focus();
                        tbText.SelectAll();
                        //Note we need to complete this when the box looses focus.
                        tbText.KeyDown += TextBox_KeyDown;
                        tbText.LostFocus += TextBox_LostFocus;
                        return;
                    }
                }
                else
                {
                    // Saved so ActionComboBox_CancelCustom can restore it.
                    PreviouslySelectedAction = ActionComboBox.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Returns the item whose text equals Value anywhere in the list, or inserts a new one in
        /// sorted place between the CustomStart and CustomEnd markers; with customs "Call" and
        /// "Visit", "Email" goes after "Call".
        /// </summary>
        private ComboBoxItem ActionComboBox_CreateIfMissing(string Value)
        {
            ComboBoxItem cbiItem = null;
            // The markers bound the custom range; only items strictly between them count for the
            // sorting position.
            int iStart = ActionComboBox.Items.IndexOf(CustomStart);
            int iEnd = ActionComboBox.Items.IndexOf(CustomEnd);
            // Starting at the start marker means a new item in an empty custom range lands right
            // after CustomStart.
            int iIndex = iStart;

            //Find custom items
            foreach (object Item in ActionComboBox.Items)
            {
                if (Item is ComboBoxItem)
                {
                    cbiItem = Item as ComboBoxItem;
                    //Find the alphabetical position
                    int iCurrent = ActionComboBox.Items.IndexOf(cbiItem);
                    // Keeps the last custom item that sorts at or before Value, so the new item
                    // goes after it; the comparison uses the current culture.
                    if (iCurrent > iStart && iCurrent < iEnd &&
                        cbiItem.Content.ToString().CompareTo(Value) <= 0)
                    {
                        iIndex = ActionComboBox.Items.IndexOf(cbiItem);
                    }
                    // An exact match returns the existing item, so no duplicate is inserted.
                    if (cbiItem.Content.ToString() == Value)
                    {
                        ComboBoxItem result = Item as ComboBoxItem;
                        return result;
                    }
                }
            }
            //New item
            cbiItem = new ComboBoxItem();
            cbiItem.Content = Value;
            // Inserts after the last custom item that sorts at or before Value, keeping the custom
            // range in order.
            ActionComboBox.Items.Insert(iIndex + 1, cbiItem); //After the last custom item.
            // Shows the end marker once a custom item exists.
            CustomEnd.Visibility = Visibility.Visible;
            return cbiItem;
        }

        /// <summary>
        /// Returns to the last non-custom choice and leaves free typing.
        /// </summary>
        private void ActionComboBox_CancelCustom()
        {
            ActionComboBox.IsEditable = false;
            ActionComboBox.SelectedItem = PreviouslySelectedAction;
        }

        private void ActionComboBox_CompleteCustom()
        {
            ActionComboBox.IsEditable = false;
            // Unchanged "Custom" text means nothing was typed, so it is treated like a cancel.
            if (this.ActionComboBox.Text == this.Custom.Content.ToString()) 
            { 
                ActionComboBox_CancelCustom();
                return; 
            }
            // IsEditable is already false, so the resulting SelectionChanged records the new item
            // as the previous selection.
            ActionComboBox.SelectedItem = ActionComboBox_CreateIfMissing(this.ActionComboBox.Text);
        }

        private void TextBox_KeyDown(Object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Escape is marked handled so it does not travel further up the tree.
                case Key.Escape:
                    ActionComboBox_CancelCustom(); 
                    e.Handled = true;
                    return;
                // Return is left unhandled; the focus loss after it does nothing because
                // IsEditable is already false.
                case Key.Return:
                    ActionComboBox_CompleteCustom();
                    return;
            }
        }

        private void TextBox_LostFocus(Object sender, RoutedEventArgs e)
        {
            // Clicking away finishes the custom entry the same way as Return, unless Escape or
            // Return already ended it.
            if (ActionComboBox.IsEditable) { ActionComboBox_CompleteCustom(); }
            e.Handled = true;
        }

        /// <summary>
        /// Applies a date preset when the user picks one: 1 today, 2 tomorrow, 3 this weekend, 4
        /// next weekend.
        /// </summary>
        private void WhenComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Make sure it's the user clicking it
            if (!this.CalledByCode)
            {
                //Index of "select..." is index 0
                if (this.WhenComboBox.SelectedIndex >= 1)
                {
                    // Today and tomorrow set both start and due to the same day.
                    if (this.WhenComboBox.SelectedIndex == 1)
                    {
                        //Today
                        this.StartDatePicker.SelectedDate = DateTime.Today;
                        this.DueDatePicker.SelectedDate = DateTime.Today;
                    }
                    else if (this.WhenComboBox.SelectedIndex == 2)
                    {
                        //Tomorrow
                        this.StartDatePicker.SelectedDate = DateTime.Today.AddDays(1);
                        this.DueDatePicker.SelectedDate = DateTime.Today.AddDays(1);
                    }
                    else if (this.WhenComboBox.SelectedIndex == 3)
                    {
                        //This weekend
                        int DaySpan = Math.Max(0, (int)DayOfWeek.Friday - (int)DateTime.Today.DayOfWeek);
                        // The offset counts days up to Friday and never goes negative, so on a
                        // Saturday Friday is today; on a Sunday it is five days ahead.
                        DateTime Friday = DateTime.Today.AddDays(DaySpan);
                        // Start is two days out unless that passes Friday: on a Monday start is
                        // Wednesday, on a Thursday it is Friday.
                        if (DateTime.Today.AddDays(2).CompareTo(Friday) > 0)
                        {
                            this.StartDatePicker.SelectedDate = Friday;
                        }
                        else
                        {
                            this.StartDatePicker.SelectedDate = DateTime.Today.AddDays(2);
                        }
                        // Due is always the Friday computed above.
                        this.DueDatePicker.SelectedDate = Friday;
                    }
                    else if (this.WhenComboBox.SelectedIndex == 4)
                    {
                        //Next weekend
                        int Sunday = (int)DayOfWeek.Friday - (int)DateTime.Today.DayOfWeek;
                        // On a Wednesday the Friday offset is 2, so start is 5 days and due 9 days
                        // from today.
                        DateTime DueDate = DateTime.Today.AddDays(Sunday + 7);
                        DateTime StartDate = DateTime.Today.AddDays(Sunday + 3);
                        this.StartDatePicker.SelectedDate = StartDate;
                        this.DueDatePicker.SelectedDate = DueDate;
                    }

                    //Set the reminder
                    if (this.Reminder.IsChecked == false && this.Reminder.IsChecked != null)
                    {
                        // Only an explicit unchecked box gets prefilled reminder values; the box
                        // itself stays unchecked.
                        SetReminder();
                    }
                }
            }
        }

        /// <summary>
        /// Deferred through the dispatcher so the bindings pick up the new card first; then the
        /// baseline is reset so loading a card does not count as a change.
        /// </summary>
        private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Need it to happen after the databinding. If it doesn't happen by the
            //time this thread gets its slice, it'll be too late. Use the Dispatcher.
            Action BindingCleanup = delegate()
            {
                this.Initialise();
                // Accepting after Initialise means values set while loading are not reported as
                // Dirty.
                this.Tracker.AcceptChanges();
            };
            Application.Current.Dispatcher.BeginInvoke(BindingCleanup);
        }

        /// <summary>
        /// Ticking the box prefills a reminder only when none is stored, so an existing reminder is
        /// kept.
        /// </summary>
        private void Reminder_Click(object sender, RoutedEventArgs e)
        {
            if (this.Reminder.IsChecked == true)
            {
                if (this.CardViewModel.Card.Meta.TaskReminder == null)
                {
                    SetReminder();
                }
            }
        }


        /// <summary>
        /// Pulls the due date and reminder date forward when the new start date is later than them;
        /// a start of the 10th with a due of the 8th moves the due to the 10th.
        /// </summary>
        private void StartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.StartDatePicker.SelectedDate != null && this.DueDatePicker.SelectedDate != null)
            {
                //Update due date
                TimeSpan oTime = ((DateTime)this.StartDatePicker.SelectedDate).Date.
                    Subtract(((DateTime)this.DueDatePicker.SelectedDate).Date);
                // Compares whole days only, so differing times on the same day never move the due
                // date.
                if (oTime.Days > 0) { this.DueDatePicker.SelectedDate = this.StartDatePicker.SelectedDate; }
            }
            if (this.StartDatePicker.SelectedDate != null && this.ReminderDatePicker.SelectedDate != null)
            {
                //Update reminder date
                if (((DateTime)this.StartDatePicker.SelectedDate).Date.
                    Subtract(((DateTime)this.ReminderDatePicker.SelectedDate).Date).Days > 0)
                { this.ReminderDatePicker.SelectedDate = this.StartDatePicker.SelectedDate; }
            }
        }

        /// <summary>
        /// Moves the start date back to the due date when the due date is set earlier than the
        /// start.
        /// </summary>
        private void DueDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DueDatePicker.SelectedDate != null && StartDatePicker.SelectedDate != null)
            {
                //Update start date
                if (((DateTime)StartDatePicker.SelectedDate).Date.Subtract(((DateTime)DueDatePicker.SelectedDate).Date).Days > 0)
                {
                    // This triggers StartDate_SelectedDateChanged, which finds the two dates equal
                    // and changes nothing further.
                    StartDatePicker.SelectedDate = DueDatePicker.SelectedDate;
                }
            }
        }

        /// <summary>
        /// A reminder before the start date moves the start back to the reminder's day.
        /// </summary>
        private void ReminderDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReminderDatePicker.SelectedDate != null && StartDatePicker.SelectedDate != null)
            {
                if (((DateTime)StartDatePicker.SelectedDate).Date.Subtract(
                    ((DateTime)this.ReminderDatePicker.SelectedDate).Date).Days > 0)
                {
                    // Moving the start also triggers StartDate_SelectedDateChanged, which then
                    // leaves the due date unless it is now earlier.
                    StartDatePicker.SelectedDate = ReminderDatePicker.SelectedDate;
                }
            }
        }
        #endregion
    }
}
