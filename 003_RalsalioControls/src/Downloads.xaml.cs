/*
 * Code-behind for a list of HistoricalItem entries shown through a CollectionViewSource resource.
 * The filter hides entries that have neither a card nor access. Header clicks choose a sort column
 * and direction and update the header arrow templates. Sorting rewrites the default view's sort
 * descriptions and refreshes the view while keeping the selection. Double-clicking an entry opens
 * its card through a shared command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Ralsalio.Controls;
using Ralsalio;
using System.ComponentModel;
using NLog;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for Downloads.xaml
    /// </summary>
    public partial class Downloads : UserControl
    {
        /// <summary>
        /// Together with LastDirection, this remembers the sort state between header clicks; it is
        /// seeded with the When header and Descending so the first toggle on that header gives
        /// Ascending.
        /// </summary>
        private GridViewColumnHeader LastHeaderClicked;
        private ListSortDirection LastDirection;

        public Downloads()
        {
           InitializeComponent();

           this.LastHeaderClicked = this.WhenHeader;
           this.LastDirection = ListSortDirection.Descending;
        }

        public void Refresh()
        {
            CollectionViewSource ItemsViewSource = this.Resources["History"] as CollectionViewSource;

            if (ItemsViewSource != null && ItemsViewSource.View != null)
            {
                HistoricalItem Selected = this.List.SelectedItem as HistoricalItem;

                // Refreshing re-runs the filter and sort, which can drop the selection, so the
                // previous item is reselected only if it is still in the list.
                ItemsViewSource.View.Refresh();

                if (this.List.Items.Contains(Selected))
                    this.List.SelectedItem = Selected;
            }

            return;
        }

        public void AutoSizeColumns()
        {
            GridView ViewGrid = this.List.View as GridView;

            if (ViewGrid != null)
            {
                foreach (GridViewColumn Column in ViewGrid.Columns)
                {
                    // Assigning NaN to a column that is already NaN is not a change, so the actual
                    // width is assigned first; setting NaN afterwards makes the column size to its
                    // content again.
                    if (Double.IsNaN(Column.Width))
                        Column.Width = Column.ActualWidth;

                    Column.Width = Double.NaN;
                }
            }

            return;
        }

        private void Sort(string SortBy, ListSortDirection Direction)
        {
            ICollectionView Items = CollectionViewSource.GetDefaultView(this.List.ItemsSource);

            if (Items == null || Items.SortDescriptions == null)
                return;

            Items.SortDescriptions.Clear();
            SortDescription Sort = new SortDescription(SortBy, Direction);
            Items.SortDescriptions.Add(Sort);

            // Any column other than When gets When, descending, as a tiebreaker; sorting by When
            // itself adds no second key.
            if (SortBy != this.WhenHeader.Tag.ToString())
            {
                Sort = new SortDescription(this.WhenHeader.Tag.ToString(), ListSortDirection.Descending);
                Items.SortDescriptions.Add(Sort);
            }

            this.Refresh();

            return;
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is HistoricalItem)
            {
                HistoricalItem Item = e.Item as HistoricalItem;

                // An entry is shown when it has a card or is marked accessible; anything that is
                // not a HistoricalItem keeps the filter's default acceptance.
                e.Accepted = Item.Card != null || Item.IsAccessible;
            }

            return;
        }

        private void ListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.List.SelectedItem is HistoricalItem)
                Commands.OpenCard.Execute((this.List.SelectedItem as HistoricalItem).Card, null);

            return;
        }

        private void List_HeaderClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader HeaderClicked = e.OriginalSource as GridViewColumnHeader;

            // Padding headers and headers without a Tag have no sort key, so clicks on them are
            // ignored.
            if (HeaderClicked == null || HeaderClicked.Role == GridViewColumnHeaderRole.Padding || HeaderClicked.Tag == null)
                return;

            // Default to sorting 1st time a header is clicked
            ListSortDirection Direction;

            // A different header starts Ascending; clicking the same header again flips the
            // direction, e.g. Ascending then Descending.
            if (HeaderClicked != this.LastHeaderClicked)
                Direction = ListSortDirection.Ascending;

            // Update and toggle state on header clicks
            else
            {
                if (this.LastDirection == ListSortDirection.Ascending)
                    Direction = ListSortDirection.Descending;
                else
                    Direction = ListSortDirection.Ascending;
            }

            Sort(HeaderClicked.Tag.ToString(), Direction);

            if (Direction == ListSortDirection.Ascending)
                HeaderClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
            else
                HeaderClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;

            // Only the previous header is reset to the neutral template, so at most one header
            // shows an arrow.
            if (this.LastHeaderClicked != null && this.LastHeaderClicked != HeaderClicked)
                this.LastHeaderClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateNeutral"] as DataTemplate;

            this.LastHeaderClicked = HeaderClicked;
            this.LastDirection = Direction;

            return;
        }
    }
}
