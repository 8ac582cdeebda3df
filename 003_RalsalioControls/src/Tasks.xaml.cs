/*
 * Shows a filtered list of cards that carry tasks, next to a preview pane whose content switches
 * between a card view and a task editor. A CollectionViewSource named "Reminders" filters the
 * DataContext collection by TaskStatus, and Refresh re-runs that filter while trying to keep the
 * selection. The EditTaskButton toggle decides, through LockdownContent, which DataTemplate fills
 * ContentPanel, and Lockdown relabels the button to match. Sizes are captured at construction and
 * on splitter drags so the preview can be collapsed, restored and reset. The complete, snooze,
 * selection and unload paths save card metadata to SqlUtil.SharedDatabase.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for Tasks.xaml
    /// </summary>
    public partial class Tasks : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Wraps the routed event so handlers attach with ordinary += syntax while WPF still routes
        /// it.
        /// </summary>
        public event System.EventHandler WindowReset
        {
            add { this.AddHandler(WindowResetEvent, value); }
            remove { this.RemoveHandler(WindowResetEvent, value); }
        }

        /// <summary>
        /// Bubbles upward from this control when ResetDimensions runs, so any ancestor element can
        /// react to the reset.
        /// </summary>
        public static readonly RoutedEvent WindowResetEvent =
            EventManager.RegisterRoutedEvent("WindowResetEvent",
            RoutingStrategy.Bubble, typeof(EventHandler), typeof(Tasks));


        // =====================================================================

        private CardViewModel PreviouslySelected;

        // =====================================================================

        private double SavedListColumnWidth = 0;
        /// <summary>
        /// Width, minimum and maximum of the preview column while it was visible;
        /// SetPreviewVisibility puts these back after the column was collapsed to zero.
        /// </summary>
        private double SavedPreviewColumnWidth = 0;
        private double SavedPreviewColumnMinWidth = 0;
        private double SavedPreviewColumnMaxWidth = 0;

        /// <summary>
        /// Sizes declared in XAML, captured once in the constructor; ResetDimensions returns to
        /// them and OriginalDimensions compares against them.
        /// </summary>
        private double OriginalPreviewColumnWidth = 0;
        private double OriginalSummaryRowHeight = 0;

        // =====================================================================

        public double SummaryHeight
        {
            get { return this.SummaryRow.Height.Value; }
            set 
            { 
                // A new pixel GridLength is assigned only when the value actually differs.
                if ( this.SummaryRow.Height.Value != value )
                {
                    this.SummaryRow.Height = new GridLength( value );
                }
            }
        }

        public double PreviewWidth
        {
            get
            {
                // While hidden the column is collapsed to 0, so the width saved before hiding is
                // reported instead.
                return (this.PreviewVisible) ? this.PreviewColumn.Width.Value : SavedPreviewColumnWidth;
            }
            set
            {
                if ( this.PreviewColumn.Width.Value != value )
                {
                    this.PreviewColumn.Width = new GridLength( value );
                }
            }
        }

        /// <summary>
        /// Read by SetPreviewVisibility to decide between restoring the saved sizes and collapsing
        /// the column.
        /// </summary>
        public bool PreviewVisible { get; set; }

        // =====================================================================

        private double mPreviewImageHeight = -1;
        /// <summary>
        /// Starts at -1, and PropertyChanged is raised only when the value really changes.
        /// </summary>
        public double PreviewImageHeight
        {
            get { return mPreviewImageHeight; }
            set 
            {
                if ( mPreviewImageHeight != value )
                {
                    mPreviewImageHeight = value;
                    OnPropertyChanged( "PreviewImageHeight" );
                }
            }
        }

        // =====================================================================

        private bool mWindowSizeChanged = false;
        /// <summary>
        /// Setting it, even to the same value, refreshes the edit button label; OriginalDimensions
        /// also reads it.
        /// </summary>
        public bool WindowSizeChanged
        {
            get { return this.mWindowSizeChanged; }
            set 
            { 
                this.mWindowSizeChanged = value;
                Lockdown();
            }
        }

        public bool OriginalDimensions
        {
            get 
            {
                // True only when the saved preview width and the summary height both still equal
                // the captured originals and no window resize has been flagged.
                return ( ( this.SavedPreviewColumnWidth == this.OriginalPreviewColumnWidth ) &&
                         ( this.SummaryRow.Height.Value == this.OriginalSummaryRowHeight ) &&
                         ( !this.WindowSizeChanged ) );
            }
        }

        // =====================================================================

        private Ralsalio.Card.TaskStatus mTaskStatus = Ralsalio.Card.TaskStatus.OnGoing;
        /// <summary>
        /// CollectionViewSource_Filter reads this value; changing it notifies bindings, but the
        /// list changes only once Refresh re-runs the filter.
        /// </summary>
        public Ralsalio.Card.TaskStatus TaskStatus
        {
            get { return mTaskStatus; }
            set
            {
                if ( mTaskStatus != value )
                {
                    mTaskStatus = value;
                    OnPropertyChanged( "TaskStatus" );
                }
            }
        }

        // =====================================================================

        #region INotifyPropertyChanged members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged( string Name )
        {
            // With no subscribers the event is null, so raising it is skipped.
            if ( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( Name ) );
            }
        }

        #endregion

        // =====================================================================

        public Tasks()
        {
            InitializeComponent();

            this.PreviewVisible = true;
            // Read right after InitializeComponent, so these are the XAML values before any drag
            // or reset changes them.
            this.OriginalPreviewColumnWidth = this.PreviewColumn.Width.Value;
            this.OriginalSummaryRowHeight = this.SummaryRow.Height.Value;
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            // Widths are saved before SetPreviewVisibility runs, so the visible branch restores
            // real sizes instead of the zero defaults.
            RememberWidths();
            SetPreviewVisibility();

            Lockdown();
        }

        // =====================================================================

        private void Lockdown()
        {
            // Only relabels the toggle: checked means the task editor is showing, so the button
            // offers the way back to the card.
            if ( this.EditTaskButton.IsChecked == true )
            {
                this.EditTaskButton.Content = "Show Card >>";
            }
            else
            {
                this.EditTaskButton.Content = "Edit Task >>";
            }
        }

        private void SetPreviewVisibility()
        {
            if ( this.PreviewVisible )
            {
                this.PreviewColumn.Width = new GridLength( SavedPreviewColumnWidth );
                this.PreviewColumn.MinWidth = SavedPreviewColumnMinWidth;
                this.PreviewColumn.MaxWidth = SavedPreviewColumnMaxWidth;
            }
            else
            {
                // Min and max are zeroed as well, so the column stays closed while hidden.
                this.PreviewColumn.Width = new GridLength( 0 );
                this.PreviewColumn.MinWidth = 0;
                this.PreviewColumn.MaxWidth = 0;

                // Hiding the preview leaves edit mode, so the card template is in place when the
                // pane is shown again.
                this.EditTaskButton.IsChecked = false;
                LockdownContent();
            }
        }

        private void RememberWidths()
        {
            // ActualWidth is the rendered pixel width, which SetPreviewVisibility later assigns
            // back as a fixed GridLength.
            SavedListColumnWidth = this.ListColumn.ActualWidth;
            SavedPreviewColumnWidth = this.PreviewColumn.ActualWidth;
            SavedPreviewColumnMinWidth = this.PreviewColumn.MinWidth;
            SavedPreviewColumnMaxWidth = this.PreviewColumn.MaxWidth;
        }

        private void LockdownContent()
        {
            // IsChecked is nullable; only an explicit true shows the editor, while false or null
            // shows the card.
            if ( this.EditTaskButton.IsChecked == true )
            {
                EditTask();
            }
            else
            {
                EditCard();
            }

            Lockdown();
        }

        private void EditTask()
        {
            // With no selected row the current template is left in place.
            if ( this.List.SelectedItem == null )
            {
                return;
            }

            // FindResource searches this control and its ancestors and throws when the key is
            // absent; the null check only covers a resource that is not a DataTemplate.
            DataTemplate dt = this.FindResource( "TaskControl" ) as DataTemplate;
            if ( dt != null )
            {
                ContentPanel.ContentTemplate = dt;

                // Editing needs the pane open, so a hidden preview is opened through the shared
                // TogglePreview command.
                if ( !PreviewVisible )
                {
                    TogglePreview();
                }
            }
        }

        private void EditCard()
        {
            if ( this.List.SelectedItem == null )
            {
                return;
            }

            DataTemplate dt = this.FindResource( "MiniCardControl" ) as DataTemplate;
            if ( dt != null )
            {
                ContentPanel.ContentTemplate = dt;
            }
        }

        public void Refresh()
        {
            // Refreshing the view re-evaluates CollectionViewSource_Filter against the current
            // TaskStatus and card data.
            CollectionViewSource cvs = this.Resources[ "Reminders" ] as CollectionViewSource;
            if ( ( cvs != null ) && ( cvs.View != null ) )
            {
                // The selection is captured before the refresh, because the refresh can remove the
                // selected row from the view.
                CardViewModel selected = this.List.SelectedItem as CardViewModel;

                cvs.View.Refresh();

                // The row is reselected only if it still passes the filter. For example, a task
                // just completed under the OnGoing filter is gone, so the selection falls through
                // to the first row.
                if ( this.List.Items.Contains( selected ) )
                {
                    this.List.SelectedItem = selected;
                }

                if ( this.List.SelectedItem == null )
                {
                    this.List.SelectedIndex = 0;
                }
            }
        }

        public void AutoSizeColumns()
        {
            GridView gv = this.List.View as GridView;
            if ( gv != null )
            {
                foreach ( GridViewColumn col in gv.Columns )
                {
                    // Assigning NaN to a column that is already NaN changes nothing. Pinning the
                    // column to its current ActualWidth first makes the NaN assignment a real
                    // change, so GridView measures the column again to fit its new content.
                    if ( Double.IsNaN( col.Width ) )
                    {
                        col.Width = col.ActualWidth;
                    }
                    col.Width = Double.NaN;
                }
            }
        }

        public void TogglePreview()
        {
            // Runs the shared command with this control as its parameter instead of setting
            // PreviewVisible directly.
            Commands.TogglePreview.Execute( this, null );
        }

        public void TogglePreview( bool Visible )
        {
            this.PreviewVisible = Visible;
            SetPreviewVisibility();

            Lockdown();
        }

        public void ResetDimensions()
        {
            this.SummaryRow.Height = new GridLength( OriginalSummaryRowHeight );
            this.SavedPreviewColumnWidth = OriginalPreviewColumnWidth;
            // While hidden, only the saved width changes; the original width appears the next time
            // the preview is shown.
            if ( this.PreviewVisible )
            {
                this.PreviewColumn.Width = new GridLength( OriginalPreviewColumnWidth );
            }

            // Reapplies the template that matches the toggle state after the resize.
            LockdownContent();

            // Raised last, after this control's own sizes are back at their originals;
            // WindowSizeChanged is not cleared here.
            this.RaiseEvent( new RoutedEventArgs( WindowResetEvent, this ) );
        }

        // =====================================================================

        private void EditTask_Executed( object sender, ExecutedRoutedEventArgs e )
        {
            if ( !( e.OriginalSource is FrameworkElement ) )
            {
                return;
            }

            FrameworkElement srcobject = e.OriginalSource as FrameworkElement;

            // The command can fire from any element inside a row, so the code climbs to the
            // containing ListViewItem to learn which row was meant.
            ListViewItem lvi = WpfUtil.FindParentByType( typeof( ListViewItem ), srcobject ) as ListViewItem;
            if ( lvi == null )
            {
                return;
            }

            int index = this.List.ItemContainerGenerator.IndexFromContainer( lvi );
            // IndexFromContainer returns -1 for a container this list did not generate.
            if ( index == -1 )
            {
                return;
            }
            
            if ( this.List.SelectedIndex != index )
            {
                this.List.SelectedIndex = index;
            }

            // Edit mode is entered only from an explicit false; when already editing, or when
            // IsChecked is null, the template is left as it is.
            if ( this.EditTaskButton.IsChecked == false )
            {
                this.EditTaskButton.IsChecked = true;
                LockdownContent();
            }
        }

        private void TaskComplete_Executed( object sender, ExecutedRoutedEventArgs e )
        {
            if ( e.Parameter is TaskAction )
            {
                TaskAction which = (TaskAction)e.Parameter;
                // Both closing actions toggle the button back and swap the template; any other
                // action keeps the editor open.
                if ( ( which == TaskAction.SaveAndClose ) || ( which == TaskAction.Cancel ) )
                {
                    this.EditTaskButton.IsChecked = !this.EditTaskButton.IsChecked;
                    LockdownContent();
                }
            }

            // Every completion runs this, because saved task data can change which rows the filter
            // accepts and how wide the columns need to be.
            Refresh();
            AutoSizeColumns();
        }

        private void CollectionViewSource_Filter( object sender, FilterEventArgs e )
        {
            // Rejected by default, so an item that is not a CardViewModel, or has no card, no
            // metadata or an empty task, never shows.
            e.Accepted = false;
            if ( e.Item is CardViewModel )
            {
                CardViewModel cvm = e.Item as CardViewModel;
                if ( ( cvm.Card != null ) && ( cvm.Card.Meta != null ) && ( !cvm.Card.Meta.IsTaskEmpty ) )
                {
                    switch ( TaskStatus )
                    {
                        case Ralsalio.Card.TaskStatus.Complete:
                            {
                                e.Accepted = cvm.Card.Meta.TaskCompleted != null;
                                break;
                            }
                        
                        case Ralsalio.Card.TaskStatus.Pending:
                            {
                                // A pending task needs a reminder time that has already passed.
                                // With a reminder at 10:00, checking at 10:05 gives +300 seconds
                                // and is accepted, while 9:55 gives -300 and is rejected; a task
                                // with no reminder stays rejected.
                                if ( ( cvm.Card.Meta.TaskCompleted == null ) && ( TaskStatus == Ralsalio.Card.TaskStatus.Pending ) && ( cvm.Card.Meta.TaskReminder != null ) )
                                {
                                    TimeSpan span = DateTime.Now.Subtract( cvm.Card.Meta.TaskReminder.Value );
                                    e.Accepted = span.TotalSeconds >= 0;
                                }
                                break;
                            }

                        default:
                            {
                                // Every other status, OnGoing included, shows each task that has
                                // no completion time.
                                e.Accepted = cvm.Card.Meta.TaskCompleted == null;
                                break;
                            }
                    }
                }
            }
        }

        // =====================================================================

        private void UserControl_Unloaded( object sender, RoutedEventArgs e )
        {
            // Saves metadata for every card in the bound collection, not just the rows the filter
            // shows, before the control leaves the tree.
            if ( this.DataContext is ObservableCollection<CardViewModel> )
            {
                ObservableCollection<CardViewModel> cardlist = this.DataContext as ObservableCollection<CardViewModel>;
                foreach ( CardViewModel cvm in cardlist )
                {
                    if ( cvm.Card != null )
                    {
                        cvm.Card.SaveMeta( SqlUtil.SharedDatabase );
                    }
                }
            }
        }

        private void UserControl_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if ( this.DataContext is ObservableCollection<CardViewModel> )
            {
                ObservableCollection<CardViewModel> Items = this.DataContext as ObservableCollection<CardViewModel>;
                // Verifying and preparing each card touches the database, so the loop runs on the
                // thread pool instead of the UI thread.
                System.Action action = new System.Action( () =>
                    {
                        foreach ( CardViewModel cvm in Items )
                        {
                            if ( cvm.Card != null )
                            {
                                cvm.Card.Verify( SqlUtil.SharedDatabase );
                                cvm.Card.PrepareMetaForEdit( SqlUtil.SharedDatabase );
                            }
                        }
                    } );
                // Started and not awaited, so the handler returns while the cards are still being
                // prepared.
                System.Threading.Tasks.Task.Factory.StartNew( action );
            }
        }

        // =====================================================================

        private void Complete_Click( object sender, RoutedEventArgs e )
        {
            if ( this.List.SelectedItem == null )
            {
                return;
            }

            CardViewModel cvm = this.List.SelectedItem as CardViewModel;
            if ( ( cvm.Card != null ) && ( cvm.Card.Meta != null ) )
            {
                cvm.Card.Meta.TaskComplete();
                // Saved first, so handlers of CardsUpdated see the completed state.
                cvm.Card.Meta.Save( SqlUtil.SharedDatabase );

                Commands.CardsUpdated.Execute( new List<string> { cvm.Card.ShortCode }, null );
            }

            // ===

            if ( this.List.SelectedIndex < ( this.List.Items.Count - 1 ) )
            {
                // The selection moves one row ahead before Refresh, so that row stays selected
                // when the completed task leaves the filter. On the last row the index stays, and
                // if that row drops out, Refresh falls back to row 0.
                this.List.SelectedIndex++;
            }

            Refresh();
            AutoSizeColumns();
        }

        private void CompleteAll_Click( object sender, RoutedEventArgs e )
        {
            List<String> Updates = new List<String>();

            if ( this.DataContext is ObservableCollection<CardViewModel> )
            {
                ObservableCollection<CardViewModel> list = this.DataContext as ObservableCollection<CardViewModel>;

                using ( CardsIndex i = new CardsIndex() )
                {
                    i.Open( Env.CardsIndexFolder );

                    // Marks every card in DataContext complete, including rows the current filter
                    // hides.
                    foreach ( CardViewModel cvm in list )
                    {
                        if ( ( cvm.Card != null ) && ( cvm.Card.Meta != null ) )
                        {
                            cvm.Card.Meta.TaskComplete();
                            cvm.Card.Meta.Save( SqlUtil.SharedDatabase );
                            Updates.Add( cvm.Card.ShortCode );
                        }
                    }

                    i.Close();
                }
            }

            // ===

            Refresh();
            AutoSizeColumns();

            // A single CardsUpdated call carries all the codes, and none is sent when nothing was
            // completed.
            if ( Updates.Count > 0 )
            {
                Commands.CardsUpdated.Execute( Updates, null );
            }
        }

        private void Snooze_Click( object sender, RoutedEventArgs e )
        {
            if ( this.List.SelectedItem == null )
            {
                return;
            }

            CardViewModel cvm = this.List.SelectedItem as CardViewModel;
            if ( ( cvm.Card != null ) && ( cvm.Card.Meta != null ) )
            {
                TimeSpan span;
                // The chosen ComboBoxItem's Tag is read as text, so a Tag such as "0:15:00"
                // snoozes the task for 15 minutes.
                if ( TimeSpan.TryParse( ( this.SnoozeTime.SelectedValue as ComboBoxItem ).Tag.ToString(), out span ) )
                {
                    cvm.Card.Meta.TaskSnooze( span );
                    cvm.Card.Meta.Save( SqlUtil.SharedDatabase );

                    Commands.CardsUpdated.Execute( new List<string> { cvm.Card.ShortCode }, null );
                }
                else
                {
                    MessageBox.Show( String.Format( "'{0}' is an invalid snooze time", ( this.SnoozeTime.SelectedValue as ComboBoxItem ).Tag.ToString() ) );
                    // After an unparsable Tag, the choice goes back to the first entry, and the
                    // card is not saved or reported.
                    this.SnoozeTime.SelectedIndex = 0;
                }
            }

            // ===

            Refresh();
            AutoSizeColumns();
        }

        private void EditTaskButton_Click( object sender, RoutedEventArgs e )
        {
            LockdownContent();
        }

        // =====================================================================

        private void List_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Recorded even when the new selection is null; List_PreviewMouseLeftButtonDown later
            // reads it as the row being left.
            PreviouslySelected = this.List.SelectedItem as CardViewModel;
            if ( this.List.SelectedItem == null )
            {
                return;
            }

            CardViewModel cvm = this.List.SelectedItem as CardViewModel;
            if ( cvm.Card != null )
            {
                cvm.Card.Verify( SqlUtil.SharedDatabase );
            }

            Task task = WpfUtil.FindByType( typeof( Task ), this.ContentPanel ) as Task;
            if ( task != null )
            {
                // Commits pending edits in the Task editor that ContentPanel currently hosts, if
                // it hosts one.
                task.AcceptChanges();
            }

            AutoSizeColumns();
        }

        private void ListItem_MouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            if ( this.List.SelectedItem != null )
            {
                // A double-click flips between the card view and the editor; it is ignored when no
                // row is selected.
                this.EditTaskButton.IsChecked = !this.EditTaskButton.IsChecked;
                LockdownContent();
            }
        }

        private void MiniCard_ImageMouseDown( object sender, RoutedEventArgs e )
        {
            // Opens the card only when this control's DataContext is a single CardViewModel rather
            // than the list collection.
            if ( this.DataContext is CardViewModel )
            {
                CardViewModel cvm = this.DataContext as CardViewModel;
                if ( cvm.Card != null )
                {
                    cvm.OpenCardCommand.Execute( cvm.Card.ShortCode );
                }
            }
        }

        private void SummarySplitter_DragCompleted( object sender, DragCompletedEventArgs e )
        {
            Lockdown();
        }

        private void SummarySplitter_DragDelta( object sender, DragDeltaEventArgs e )
        {
            Lockdown();
        }

        private void PreviewSplitter_DragCompleted( object sender, DragCompletedEventArgs e )
        {
            // Widths are saved on every drag step and again at its end, so collapsing and
            // restoring the preview brings back the width the user dragged to.
            RememberWidths();
            Lockdown();
        }

        private void PreviewSplitter_DragDelta( object sender, DragDeltaEventArgs e )
        {
            RememberWidths();
            Lockdown();
        }

        private void TaskPanel_MouseDown( object sender, MouseButtonEventArgs e )
        {
            // Clicking the task panel flips edit mode, just like the toggle button.
            this.EditTaskButton.IsChecked = !this.EditTaskButton.IsChecked.Value;
            LockdownContent();
        }

        private void List_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            ListViewItem item = null;
            if ( e.OriginalSource is ListViewItem )
            {
                item = e.OriginalSource as ListViewItem;
            }
            else if ( e.OriginalSource is FrameworkElement )
            {
                // A click usually lands on a child element inside a row, so the code climbs to the
                // containing ListViewItem.
                item = WpfUtil.FindParentByType( typeof( ListViewItem ), e.OriginalSource as FrameworkElement ) as ListViewItem;
            }
            
            // ===

            if ( ( item != null ) && ( this.PreviouslySelected != null ) )
            {
                // Preview events run before the list changes its selection, so PreviouslySelected
                // still names the row being left and can be saved before it loses focus.
                int index = this.List.ItemContainerGenerator.IndexFromContainer( item );
                if ( PreviouslySelected != this.List.Items[ index ] as CardViewModel )
                {
                    Task task = WpfUtil.FindByType( typeof( Task ), this.ContentPanel ) as Task;
                    if ( task != null )
                    {
                        // Clicking a different row saves the open editor and the previous card's
                        // metadata; clicking the same row saves nothing.
                        task.Save( SqlUtil.SharedDatabase );
                    }

                    if ( PreviouslySelected.Card != null )
                    {
                        PreviouslySelected.Card.SaveMeta( SqlUtil.SharedDatabase );
                    }
                }
            }
        }
    }
}
