/*
 * Edits the tags of one card in two lists: the left one shows unassigned tags, narrowed by a
 * search box, and the right one shows assigned tags. Both lists are filtered views over the same
 * Ralsalio.Manage.Tags collection, exposed through the UnassignedTags and AssignedTags view
 * sources. Initialise runs on Loaded and reads the Meta that DataContextChanged took from the
 * CardControlViewModel, so the DataContext must be set before then. Moving, adding and colouring
 * change Tag objects in memory, and UpdateLists refreshes both views. Save, run by the
 * TagsComplete command, writes to the database, and a dirty control asks before its window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Data;
using Borgstrup.EditableTextBlock;
using Ralsalio.Card;
using Ralsalio.Sql;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for Tags.xaml
    /// </summary>
    public partial class Tags : UserControl, INotifyPropertyChanged, IDynamicControl
    {
        #region Local variables

        /// <summary>
        /// Backing field for ManagedTags; it is replaced with a fresh collection on each
        /// Initialise.
        /// </summary>
        private Ralsalio.Manage.Tags mManagedTags;
        /// <summary>
        /// Kept so Unloaded can detach the Closing handler that Loaded attached.
        /// </summary>
        private Window ParentWindow;

        #endregion

        #region Properties

        /// <summary>
        /// Set from the DataContext; TagsComplete_Executed uses its ShowNoneCommand to leave the
        /// tags view.
        /// </summary>
        public CardControlViewModel CardControlViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// The card from CardControlViewModel.Card; its Meta is read at DataContext time and again
        /// when TagsComplete sends HaveMeta.
        /// </summary>
        public Base Base
        {
            get;
            private set;
        }

        /// <summary>
        /// Card metadata whose tag list is read into ManagedTags and written back on Save; AddTag
        /// and the move methods throw while it is null.
        /// </summary>
        public Ralsalio.Card.Meta Meta
        {
            get;
            private set;
        }

        public Ralsalio.Manage.Tags ManagedTags
        {
            get
            {
                return mManagedTags;
            }
            set
            {
                // Assigning the same instance again returns early, so no duplicate handler or
                // change notification is raised.
                if (mManagedTags == value)
                    return;

                mManagedTags = value;

                // Forwards the collection's Dirty notifications so bindings on this control's
                // Dirty update.
                if (mManagedTags != null)
                    mManagedTags.PropertyChanged += ManagedTags_PropertyChanged;

                OnPropertyChanged("ManagedTags");
            }
        }

        void ManagedTags_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Dirty")
                OnPropertyChanged("Dirty");
        }

        /// <summary>
        /// Used for the heading and for message box captions; with no Base it reads "Tags - " and
        /// nothing after.
        /// </summary>
        public String Title
        {
            get
            {
                string NameDisplay = "";

                if (Base != null)
                    NameDisplay = this.Base.NameDisplay;

                return String.Format( "Tags - {0}", NameDisplay );
            }
        }

        /// <summary>
        /// True when either the card metadata or the tag collection reports unsaved changes; a null
        /// part counts as clean.
        /// </summary>
        public bool Dirty
        {
            get
            {
                bool IsDirty = false;

                if (Meta != null)
                    IsDirty = IsDirty || Meta.Dirty;

                if (ManagedTags != null)
                    IsDirty = IsDirty || ManagedTags.Dirty;

                return IsDirty;
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by hand after any step that can change Dirty, because Dirty is computed rather
        /// than stored.
        /// </summary>
        protected void OnPropertyChanged(string Name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
        }

        #region Constructor

        public Tags()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips database access in the designer, where no card is present.
            if (WpfUtil.IsInDesignMode)
                return;

            Heading.Content = Title;

            // Needs Meta, which is only set once DataContextChanged has received a
            // CardControlViewModel.
            Initialise();

            // Hooks the owning window so closing it runs the same save prompt as
            // DynamicControlReady.
            ParentWindow = WpfUtil.FindParentByType(typeof(Window), this) as Window;
            if (ParentWindow != null)
                ParentWindow.Closing += ParentWindow_Closing;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ParentWindow != null)
                ParentWindow.Closing -= ParentWindow_Closing;
        }

        /// <summary>
        /// A false result from the prompt (the user chose Cancel) stops the window from closing.
        /// </summary>
        private void ParentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Shutting down - Check that it is OK to close this child
            if (!this.DynamicControlReady())
                e.Cancel = true;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext type leaves the previous card, Base and Meta in place.
            if (DataContext is CardControlViewModel)
            {
                CardControlViewModel = DataContext as CardControlViewModel;

                Base = CardControlViewModel.Card;
                if (Base != null)
                {
                    Meta = Base.Meta;
                    if (Meta != null)
                    {
                        Meta.PropertyChanged += Meta_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws both lists when the card's tag list changes from elsewhere, for example after
        /// WriteMetaTags in Save.
        /// </summary>
        void Meta_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Tags")
                UpdateLists();
        }

        #endregion

        #region IDynamicControl

        public bool DynamicControlReady()
        {
            // Called before the control is closed
            // Returns true if it is OK to close the control
            
            if (Dirty)
            {
                // Yes saves, No discards, and Cancel or dismissing the box keeps the control open.
                MessageBoxResult Result =
                    MessageBox.Show("Would you like to save changes to the Tags for this Card?\n\nClick Cancel to continue editing.",
                    Title,
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question);

                switch (Result)
                {
                    case MessageBoxResult.Yes:
                        // Routed to TagsComplete_Executed on this control, which saves, forwards
                        // the command to the parent and closes the view.
                        Commands.TagsComplete.Execute(TaskAction.SaveAndClose, this);
                        break;
                    case MessageBoxResult.No:
                        Commands.TagsComplete.Execute(TaskAction.Cancel, this);
                        break;
                    // Any answer other than Yes or No, including closing the dialog, reports the
                    // control as not ready to close.
                    default:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tells the target to hide the tags view by sending ShowTags with false.
        /// </summary>
        public void DynamicControlCleanUp(IInputElement Target)
        {
            // Called just before RemoveCardControl
            // Use this to clean up any user added elements

            Commands.ShowTags.Execute(false, Target);
        }

        public void DynamicControlReset(DependencyObject Target)
        {
            // Called just before ResetCardControl
            // Use this to do something to the containing CardControl before it's reset
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a new tag collection on every load, so edits from an earlier load are not carried
        /// over.
        /// </summary>
        private void Initialise()
        {
            // Set up a new lot of managed tags
            ManagedTags = new Ralsalio.Manage.Tags();

            // Load the data
            ManagedTags.Load(SqlUtil.SharedDatabase);
            // Reads the card's current tags after the shared database load.
            ManagedTags.ReadMetaTags(Meta);
            // Runs after both reads, so the loaded state is accepted as the starting state.
            ManagedTags.AcceptChanges();
  
            // Update the GUI
            UpdateLists();

        }

        /// <summary>
        /// Throws rather than returning false when any input is missing; in the code shown it
        /// returns true whenever it completes.
        /// </summary>
        public bool Save(RalsalioDatabase Database)
        {
            // Save data to the given database

            if (Database == null)
                throw new ArgumentNullException("Database");

            if (ManagedTags == null)
                throw new InvalidOperationException("ManagedTags is null");

            if (Meta == null)
                throw new InvalidOperationException("Meta is null");

            // Save changes
            ManagedTags.Save(Database);
            // Copies the edited assignment back into Meta after the tag table is saved.
            ManagedTags.WriteMetaTags(Meta);

            // Meta is written to the database only when the previous step left it changed.
            if (Meta != null && Meta.Dirty)
                Meta.Save(Database);

            OnPropertyChanged("Dirty");

            return true;
        }

        /// <summary>
        /// Throws if Loaded has not yet run Initialise; otherwise it discards the tag edits and
        /// redraws.
        /// </summary>
        public void Cancel()
        {
            if (ManagedTags == null)
                throw new InvalidOperationException("ManagedTags is null");

            ManagedTags.CancelChanges();
            UpdateLists();
        }

        /// <summary>
        /// Refresh re-runs both filters, which drops the selection, so each list's selection is
        /// captured first and restored afterwards.
        /// </summary>
        private void UpdateLists()
        {
            //// Save selection state and apply after update

            List<Ralsalio.Manage.Tag> SelectedState = null;

            CollectionViewSource cvs = Resources["UnassignedTags"] as CollectionViewSource;
            if (cvs != null && cvs.View != null)
            {
                // Copied into a new list, because Refresh changes SelectedItems.
                SelectedState = LeftListView.SelectedItems.Cast<Ralsalio.Manage.Tag>().ToList();
                cvs.View.Refresh();
                // Only items still shown are reselected; a tag just moved to the other list stays
                // unselected.
                if (SelectedState != null)
                    foreach (Ralsalio.Manage.Tag AT in SelectedState)
                        if (LeftListView.Items.Contains(AT))
                            LeftListView.SelectedItems.Add(AT);
            }

            cvs = Resources["AssignedTags"] as CollectionViewSource;
            if (cvs != null && cvs.View != null)
            {
                SelectedState = RightListView.SelectedItems.Cast<Ralsalio.Manage.Tag>().ToList();
                cvs.View.Refresh();
                if (SelectedState != null)
                    foreach (Ralsalio.Manage.Tag AT in SelectedState)
                        if (RightListView.Items.Contains(AT))
                            RightListView.SelectedItems.Add(AT);
            }

            // Every move, cancel and search goes through here, so Dirty is re-announced each time.
            OnPropertyChanged("Dirty");
        }

        /// <summary>
        /// Returns false after showing an error when the name is already in use, so callers keep
        /// the typed text for correction.
        /// </summary>
        private bool AddTag(string TagName)
        {
            // Create a new Tag and add it to the end of the list

            if (ManagedTags == null)
                throw new InvalidOperationException("ManagedTags is null");

            if (Meta == null)
                throw new InvalidOperationException("Meta is null");

            // Make sure tag is unique
            var Found = from CurrentTag in ManagedTags.Current
                        where CurrentTag.Name == TagName
                        select CurrentTag;
            // Names are compared exactly with ==, so "Work" and "work" count as different; the
            // name must be absent from both the collection and the card's Meta.
            if (Found.Count() > 0 || (Meta.Tags.Contains(TagName)))
            {
                MessageBox.Show("Tag name should be different from others!", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // The new tag starts with null in its second and third arguments and true as its last;
            // it is added to the collection only.
            Ralsalio.Manage.Tag TagAdded = new Ralsalio.Manage.Tag(TagName, null, null, true);
            ManagedTags.Current.Add(TagAdded);

            return true;

        }
        
        /// <summary>
        /// Assigns every selected unassigned tag, then redraws so they appear in the right list.
        /// </summary>
        private void MoveRight()
        {
            // Move selected tags right
            if (Meta == null)
                throw new InvalidOperationException("Meta is null");

            // The selection is copied before any Assigned flag changes, so the loop never walks
            // the live selection.
            List<Ralsalio.Manage.Tag> TagsToMove = new List<Ralsalio.Manage.Tag>();

            // Take a copy of the currently selected items
            foreach (Ralsalio.Manage.Tag ManagedTag in LeftListView.SelectedItems)
                TagsToMove.Add(ManagedTag);

            // Move the copied items to the Meta SelectedList
            foreach (Ralsalio.Manage.Tag ManagedTag in TagsToMove)
                ManagedTag.Assigned = true;

            UpdateLists();
        }

        /// <summary>
        /// The mirror of MoveRight: it unassigns the selected tags in the right list.
        /// </summary>
        private void MoveLeft()
        {
            // Move selected tags left
            if (Meta == null)
                throw new InvalidOperationException("Meta is null");

            List<Ralsalio.Manage.Tag> TagsToMove = new List<Ralsalio.Manage.Tag>();

            // Take a copy of the currently selected items
            foreach (Ralsalio.Manage.Tag ManagedTag in RightListView.SelectedItems)
                TagsToMove.Add(ManagedTag);

            // Move the copied items out of the Meta SelectedList
            foreach (Ralsalio.Manage.Tag ManagedTag in TagsToMove)
                ManagedTag.Assigned = false;

            UpdateLists();
        }

        /// <summary>
        /// Returns null when the item has no ContentPresenter; the cast throws if the named
        /// template element has another type.
        /// </summary>
        private EditableTextBlock FindEditableTextBlock(ListViewItem ListViewItem)
        {
            // Find and return the EditableTextBlock element, starting at the given ListViewItem
            EditableTextBlock EditableTextBlock = null;

            ContentPresenter Presenter = WpfUtil.FindVisualChild<ContentPresenter>(ListViewItem);
            // The template's FindName needs the presenter as the templated parent to find the
            // element it created.
            if (Presenter != null)
                EditableTextBlock = (EditableTextBlock)Presenter.ContentTemplate.FindName("EditableTextBlock", Presenter);

            return EditableTextBlock;
        }

        /// <summary>
        /// Does nothing if no editable text block is found in the item.
        /// </summary>
        private void EditTag(ListViewItem ListViewItem)
        {
            EditableTextBlock EditableTextBlock = FindEditableTextBlock(ListViewItem);

            if (EditableTextBlock != null)
                // Switch to edit mode
                EditableTextBlock.IsInEditMode = true;
        }

        /// <summary>
        /// Applies the clicked label's background to the tags selected in both lists.
        /// </summary>
        private void AddColour(Label Label)
        {
            if (Label == null)
                throw new ArgumentNullException("Label");

            foreach (Ralsalio.Manage.Tag TAG in LeftListView.SelectedItems)
            {
                // A background whose string form matches this value clears the tag's colour to
                // null instead of storing that string.
                if (Label.Background.ToString() == "#00FFFFFF")
                {
                    TAG.Colour = null;
                }
                else
                {
                    TAG.Colour = Label.Background.ToString();
                }
            }

            foreach (Ralsalio.Manage.Tag TAG in RightListView.SelectedItems)
            {
                if (Label.Background.ToString() == "#00FFFFFF")
                {
                    TAG.Colour = null;
                }
                else
                {
                    TAG.Colour = Label.Background.ToString();
                }
            }

            // Changing colours does not refresh the lists, so Dirty is raised here directly.
            OnPropertyChanged("Dirty");
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the command both from the ribbon and from DynamicControlReady, then re-executes
        /// it on the parent so the outer handlers see it too.
        /// </summary>
        private void TagsComplete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Commands with a non-TaskAction parameter are ignored.
            if (!(e.Parameter is TaskAction))
                return;

            TaskAction Action = (TaskAction)e.Parameter;

            IInputElement SourceTarget = null;
            if (this.Parent is IInputElement)
                SourceTarget = this.Parent as IInputElement;

            switch (Action)
            {
                case TaskAction.Save:
                case TaskAction.SaveAndClose:

                    // In the code shown Save throws rather than returning false, so the early
                    // return is reached only if that changes.
                    if (Save(SqlUtil.SharedDatabase) == false)
                        return;
                    Commands.TagsComplete.Execute(Action, SourceTarget);
                    // Passes the saved Meta upward so the containing control can use the updated
                    // tags.
                    Commands.HaveMeta.Execute(Base.Meta, SourceTarget);
                    break;

                case TaskAction.Cancel:

                    Cancel();
                    Commands.TagsComplete.Execute(Action, SourceTarget);
                    break;
            }

            // Plain Save leaves the tags view open, while Cancel and SaveAndClose close it.
            if ((Action == TaskAction.Cancel) || (Action == TaskAction.SaveAndClose))
                CardControlViewModel.ShowNoneCommand.Execute(null);
        }

        /// <summary>
        /// Keeps items already rejected, applies the search text when there is any, and then hides
        /// assigned tags.
        /// </summary>
        private void UnassignedTags_Filter(object sender, FilterEventArgs e)
        {
            if (!(e.Item is Ralsalio.Manage.Tag))
                return;

            Ralsalio.Manage.Tag Tag = e.Item as Ralsalio.Manage.Tag;

            // Case-sensitive substring match: "ar" keeps "Cars" but not "ART".
            if (!String.IsNullOrEmpty(TextSearch.Text))
                e.Accepted = (e.Accepted && Tag.Name.Contains(TextSearch.Text));

            e.Accepted = (e.Accepted && !(e.Item as Ralsalio.Manage.Tag).Assigned);
        }

        /// <summary>
        /// No search is applied here, so every assigned tag is always listed.
        /// </summary>
        private void AssignedTags_Filter(object sender, FilterEventArgs e)
        {
            if (!(e.Item is Ralsalio.Manage.Tag))
                return;

            e.Accepted = (e.Item as Ralsalio.Manage.Tag).Assigned;
        }

        /// <summary>
        /// Refreshes only in Delayed mode, so this button runs the search.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (TextSearch.SearchMode == SearchMode.Delayed)
                UpdateLists();
        }

        private void TextSearch_Search(object sender, RoutedEventArgs e)
        {
            if (TextSearch.SearchMode == SearchMode.Delayed)
                UpdateLists();
        }

        /// <summary>
        /// Clears the box only after a successful add, so a rejected name stays for editing.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if(AddTag(TextAdd.Text))
                TextAdd.Text = null;
        }

        private void TextAdd_Search(object sender, RoutedEventArgs e)
        {
            if (AddTag(TextAdd.Text))
                TextAdd.Text = null;
        }

        private void ShiftLeft_Click(object sender, RoutedEventArgs e)
        {
            MoveLeft();
        }

        private void ShiftRight_Click(object sender, RoutedEventArgs e)
        {
            MoveRight();
        }

        /// <summary>
        /// A sender that is not a Label reaches AddColour as null and throws.
        /// </summary>
        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Label CurrentLabel = sender as Label;
            AddColour(CurrentLabel);
        }

        /// <summary>
        /// F2 renames the focused tag in place.
        /// </summary>
        private void ListItem_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2 && sender is ListViewItem)
                EditTag(sender as ListViewItem);
        }

        private void LeftListItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            MoveRight();
        }

        /// <summary>
        /// Clears the other list's selection first, so a following colour click affects only tags
        /// in this list.
        /// </summary>
        private void LeftListItem_RightClick(object sender, MouseEventArgs e)
        {
            if (sender is ListViewItem)
            {
                RightListView.SelectedItem = null;
                EditTag(sender as ListViewItem);
            }
        }
        
        /// <summary>
        /// Keeps the selection to one list at a time, because AddColour applies to both.
        /// </summary>
        private void LeftListItem_Click(object sender, MouseEventArgs e)
        {
            if (sender is ListViewItem)
            {
                RightListView.SelectedItem = null;
            }
        }

        private void RightListItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            MoveLeft();
        }

        /// <summary>
        /// The mirror of LeftListItem_RightClick for the assigned list.
        /// </summary>
        private void RightListItem_RightClick(object sender, MouseEventArgs e)
        {
            if (sender is ListViewItem)
            {
                LeftListView.SelectedItem = null;
                EditTag(sender as ListViewItem);
            }
        }

        private void RightListItem_Click(object sender, MouseEventArgs e)
        {
            if (sender is ListViewItem)
            {
                LeftListView.SelectedItem = null;
            }
        }
        #endregion
    }
}
