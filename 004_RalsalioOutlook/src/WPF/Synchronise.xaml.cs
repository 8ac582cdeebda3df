/*
 * Shows a list of pending contact updates, lets the user pick rows, then applies the picked rows
 * to Outlook on a background worker. The list arrives as a List<UpdateItem> in DataContext, and
 * Lockdown re-derives the button states from it after every selection change. Apply switches to
 * processing mode through PrepareUI, which sets the Processing flag that both freezes cell clicks
 * and makes the view filter show only selected rows. It then hands the same list to the worker,
 * which looks up each selected row's card in a cards index and updates, adds or deletes the
 * Outlook contact while reporting percentage progress. Completion hides the toolbar and shows the
 * outcome in the info bar.
 */
namespace Ralsalio.Outlook.WPF
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Data;

    using Ralsalio.Card;
    using Ralsalio.Controls;

    using Microsoft.Office.Interop.Outlook;

    using Marshal = System.Runtime.InteropServices.Marshal;

    /// <summary>
    /// Interaction logic for Synchronise.xaml 
    /// </summary>
    public partial class Synchronise : Window
    {
        /// <summary>
        /// Created fresh on each Apply; DoWork reports progress through this field, so it is
        /// assigned before RunWorkerAsync is called.
        /// </summary>
        private BackgroundWorker UpdateCardsWorker;

        /// <summary>
        /// Count of selected rows, the divisor for the progress percentage.
        /// </summary>
        private double TotalItems;

        /// <summary>
        /// Rows handled so far; only rows whose update type and card type match a branch in DoWork
        /// add to it.
        /// </summary>
        private double ItemsProcessed;

        /// <summary>
        /// Set by PrepareUI and not cleared in this class; while true, cell clicks are ignored and
        /// the filter hides unselected rows.
        /// </summary>
        private bool Processing = false;

        public Synchronise()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.LoadSettings();

            // The grid starts in selection mode, with the processed column hidden until PrepareUI
            // swaps the two columns.
            this.SelectedColumn.Visibility = System.Windows.Visibility.Visible;
            this.ProcessedColumn.Visibility = System.Windows.Visibility.Hidden;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.SaveSettings();
        }

        /// <summary>
        /// LoadSettings loads the size and position of the form from user settings 
        /// </summary>
        private void LoadSettings()
        {
            Properties.Settings me = Properties.Settings.Default;

            // A stored value of -1 means no size was saved, so the size from the XAML is kept.
            if (me.Synchronise_Width != -1d)
            {
                this.Width = me.Synchronise_Width;
            }

            if (me.Synchronise_Height != -1d)
            {
                this.Height = me.Synchronise_Height;
            }

            this.WindowState = me.Synchronise_WindowState;
        }

        /// <summary>
        /// SaveSettings saves the size and position of the form to user settings 
        /// </summary>
        private void SaveSettings()
        {
            Properties.Settings me = Properties.Settings.Default;

            me.Synchronise_Width = this.Width;
            me.Synchronise_Height = this.Height;
            me.Synchronise_WindowState = this.WindowState;

            // Persists the values so LoadSettings restores them the next time this window is
            // created.
            me.Save();
        }

        /// <summary>
        /// Called when the form is shown or unsuccessfully closed
        /// </summary>
        private void Lockdown()
        {
            // Does nothing unless DataContext is a List<UpdateItem>, so the buttons keep their
            // current states otherwise.
            if (this.DataContext is List<UpdateItem>)
            {
                List<UpdateItem> UpdateItems = this.DataContext as List<UpdateItem>;

                int selectedCount = 0;
                foreach (UpdateItem ui in UpdateItems)
                {
                    // Rows already processed do not count as selected.
                    if (ui.Selected && !ui.Processed)
                    {
                        selectedCount++;
                    }
                }

                // Example: with 5 rows and 2 selected, all three buttons are enabled; with all 5
                // selected, SelectAll is disabled; with none selected, only SelectAll stays
                // enabled.
                this.SelectAll.IsEnabled = selectedCount < UpdateItems.Count ? true : false;
                this.DeselectAll.IsEnabled = selectedCount > 0 ? true : false;
                this.Apply.IsEnabled = selectedCount > 0 ? true : false;
            }
        }

        private void PrepareUI()
        {
            // The buttons stay disabled after the run, since the completion handler does not
            // enable them again.
            this.SelectAll.IsEnabled = false;
            this.DeselectAll.IsEnabled = false;
            this.Apply.IsEnabled = false;

            this.SelectedColumn.Visibility = System.Windows.Visibility.Hidden;
            this.ProcessedColumn.Visibility = System.Windows.Visibility.Visible;

            // Set before the refresh below so the filter already sees processing mode.
            Processing = true;

            if (this.Resources["UpdateItems"] is CollectionViewSource)
            {
                CollectionViewSource UpdateItems = this.Resources["UpdateItems"] as CollectionViewSource;
                // Refreshing the view re-runs CollectionViewSource_Filter over every row, which
                // now hides the unselected ones.
                UpdateItems.View.Refresh();
            }
        }

        private void DeleteRalsalioItem(ContactItem contactItem)
        {
            if (null != contactItem)
            {
                contactItem.Delete();
                // Releases the COM reference held for the deleted Outlook contact.
                Marshal.ReleaseComObject(contactItem);
                contactItem = null;
            }
        }

        #region Window (WPF) message handlers 

        /// <summary>
        /// Button states are recomputed whenever a new list is assigned.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Lockdown();
        }

        #endregion

        #region Control (WPF) message handlers 

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is List<UpdateItem>))
            {
                return;
            }

            List<UpdateItem> UpdateItems = this.DataContext as List<UpdateItem>;

            foreach (UpdateItem updateItem in UpdateItems)
            {
                updateItem.Selected = true;
            }

            this.Lockdown();
        }

        private void DeselectAll_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is List<UpdateItem>))
            {
                return;
            }

            List<UpdateItem> UpdateItems = this.DataContext as List<UpdateItem>;

            foreach (UpdateItem updateItem in UpdateItems)
            {
                updateItem.Selected = false;
            }

            this.Lockdown();
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selection is frozen once a run has started.
            if (Processing)
            {
                return;
            }

            DataGridCell dataGridCell = sender as DataGridCell;
            if (dataGridCell.DataContext is UpdateItem)
            {
                UpdateItem updateItem = dataGridCell.DataContext as UpdateItem;
                // A left click anywhere in a cell toggles that row's selection.
                updateItem.Selected = !updateItem.Selected;
                this.Lockdown();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateCardsWorker = new BackgroundWorker();
            this.UpdateCardsWorker.WorkerReportsProgress = true;
            // Cancellation is turned off, so a run that has started goes on to the end.
            this.UpdateCardsWorker.WorkerSupportsCancellation = false;

            this.UpdateCardsWorker.DoWork += new DoWorkEventHandler(this.UpdateCardsWorker_DoWork);
            this.UpdateCardsWorker.ProgressChanged += new ProgressChangedEventHandler(this.UpdateCardsWorker_ProgressChanged);
            this.UpdateCardsWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.UpdateCardsWorker_RunWorkerCompleted);

            // Runs before the worker starts, so the grid is locked and filtered before any row is
            // marked processed.
            this.PrepareUI();

            // The DataContext list itself is passed, so the worker changes the same UpdateItem
            // objects that the grid is bound to.
            this.UpdateCardsWorker.RunWorkerAsync(this.DataContext);
        }

        private void UpdateCardsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Nothing is done when the list is empty or the argument is not a List<UpdateItem>.
            List<UpdateItem> argumentItems = e.Argument as List<UpdateItem>;
            if (argumentItems == null || argumentItems.Count == 0)
            {
                return;
            }

            Folder ContactsFolder = null;

            try
            {
                Functions functions = new Functions();
                ContactsFolder = functions.GetRalsalioRootFolder();
                functions = null;

                using (CardsIndex cardsIndex = new CardsIndex())
                {
                    // Opened from the configured folder and closed after the loop, before the
                    // using block disposes it.
                    cardsIndex.Open(Env.CardsIndexFolder);

                    // The total counts selected rows in the list.
                    this.TotalItems = 0;
                    foreach (UpdateItem updateItem in argumentItems)
                    {
                        if (updateItem.Selected)
                        {
                            this.TotalItems++;
                        }
                    }

                    // Only selected rows in the list are processed.
                    for (int i = 0; i < argumentItems.Count; i++)
                    {
                        if (argumentItems[i] is UpdateItem)
                        {
                            UpdateItem updateItem = argumentItems[i] as UpdateItem;
                            if (updateItem.Selected)
                            {
                                UpdateCard updateCard = new UpdateCard();
                                // The card is fetched for every selected row, including Delete
                                // rows, which do not use it.
                                Base card = cardsIndex.Card(updateItem.CardNumber);
                                // The prefix of UpdateType picks the action: Update compares and
                                // changes the linked contact, Add creates one in the root folder,
                                // and Delete removes the linked contact.
                                if (updateItem.UpdateType.StartsWith("Update"))
                                {
                                    if (card.CardType == CardType.Listing)
                                    {
                                        updateCard.CheckDifferenceThenChangeIt(updateItem.ContactItem, (card as Listing), "Auto");
                                        this.ItemsProcessed++;
                                    }
                                    else if (card.CardType == CardType.Business)
                                    {
                                        updateCard.CheckDifferenceThenChangeIt(updateItem.ContactItem, (card as Business), "Auto");
                                        this.ItemsProcessed++;
                                    }
                                    else if (card.CardType == CardType.Personal)
                                    {
                                        updateCard.CheckDifferenceThenChangeIt(updateItem.ContactItem, (card as Personal), "Auto");
                                        this.ItemsProcessed++;
                                    }
                                }
                                else if (updateItem.UpdateType.StartsWith("Add"))
                                {
                                    if (card.CardType == CardType.Listing)
                                    {
                                        updateCard.AddListCardItemToOutlook((card as Listing), ContactsFolder);
                                        this.ItemsProcessed++;
                                    }
                                    else if (card.CardType == CardType.Business)
                                    {
                                        updateCard.AddBusinessCardItemToOutlook((card as Business), ContactsFolder);
                                        this.ItemsProcessed++;
                                    }
                                    else if (card.CardType == CardType.Personal)
                                    {
                                        updateCard.AddPersonalCardItemToOutlook((card as Personal), ContactsFolder);
                                        this.ItemsProcessed++;
                                    }
                                }
                                else if (updateItem.UpdateType.StartsWith("Delete"))
                                {
                                    this.DeleteRalsalioItem(updateItem.ContactItem);
                                    this.ItemsProcessed++;
                                }

                                card = null;
                                updateCard = null;

                                // Example: with 4 selected rows, after the third handled row the
                                // report is (int)(3 / 4 * 100) = 75. A row that matches no branch
                                // still reports, but without adding to the count.
                                this.UpdateCardsWorker.ReportProgress((int)((this.ItemsProcessed / this.TotalItems) * 100));

                                // The row is marked processed after the report, even when no
                                // branch matched it.
                                updateItem.Processed = true;
                                updateItem = null;
                            }
                        }
                    }

                    cardsIndex.Close();
                }
            }
            finally
            {
                // The root folder's COM reference is released even when processing throws.
                if (null != ContactsFolder)
                {
                    Marshal.ReleaseComObject(ContactsFolder);
                    ContactsFolder = null;
                }
            }
        }

        private void UpdateCardsWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.ProgressBar.Value = e.ProgressPercentage;
        }

        private void UpdateCardsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The toolbar is hidden and Cancel is relabelled Close, leaving only dismissal once a
            // run has ended.
            this.Toolbar.Visibility = System.Windows.Visibility.Hidden;
            this.Cancel.Content = "Close";
            // An exception thrown in DoWork arrives here as e.Error and is shown in the info bar
            // instead of the success message.
            if (null != e.Error)
            {
                this.InfoBar.ErrorException(e.Error);
            }
            else
            {
                this.InfoBar.Custom("Synchronisation Successful", InfoBarStatus.Success);
            }

            // Runs after both success and failure.
            Functions functions = new Functions();
            functions.ChangeViewFieldForTableView();
            functions = null;
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // Before a run every row passes; once Processing is set, only selected rows stay
            // visible.
            if (Processing && e.Item is UpdateItem)
            {
                UpdateItem UpdateItem = e.Item as UpdateItem;
                e.Accepted = UpdateItem.Selected;
            }
            else
            {
                e.Accepted = true;
            }
        }
        #endregion
    }
}
