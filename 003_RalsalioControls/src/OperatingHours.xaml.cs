/*
 * Code-behind for a control that shows a week of opening hours as table rows and hides each day
 * whose hours string is empty. When the data context changes, it points BindingMeta resources at
 * the view model's card and then tidies. The first tidy takes a snapshot of the Week rows. Later
 * tidies restore the rows from that snapshot before removing the empty days again.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ralsalio.Controls
{
    public partial class OperatingHours : UserControl
    {
        public OperatingHours()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The full row set, captured on the first tidy before any row is removed and used to
        /// restore the rows on every later tidy.
        /// </summary>
        private List<TableRow> allRows;

        private void Tidy()
        {
            if (allRows == null) allRows = new List<TableRow>(Week.Rows);
            else
            {
                // Clearing and re-adding in snapshot order puts previously removed days back in
                // their original positions.
                Week.Rows.Clear();
                foreach (var row in allRows) Week.Rows.Add(row);
            }

            if (DataContext is CardViewModel)
            {
                var cardview = DataContext as CardViewModel;
                if (cardview.Card != null)
                {
                    Ralsalio.Card.Items.OperatingHours oh = null;

                    try
                    {
                        // Card is read dynamically, so a card without an OperatingHours member
                        // throws RuntimeBinderException. If that member is missing or has another
                        // type, all rows stay shown.
                        dynamic card = cardview.Card;
                        if (card.OperatingHours is Ralsalio.Card.Items.OperatingHours) oh = card.OperatingHours as Ralsalio.Card.Items.OperatingHours;
                        else return;
                    }
                    catch(Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                    {
                        return;
                    }

                    // Removal only ever shrinks the Week group; rows removed here are added
                    // back at the start of the next tidy.
                    if (string.IsNullOrEmpty(oh.Monday)) Week.Rows.Remove(Monday);
                    if (string.IsNullOrEmpty(oh.Tuesday)) Week.Rows.Remove(Tuesday);
                    if (string.IsNullOrEmpty(oh.Wednesday)) Week.Rows.Remove(Wednesday);
                    if (string.IsNullOrEmpty(oh.Thursday)) Week.Rows.Remove(Thursday);
                    if (string.IsNullOrEmpty(oh.Friday)) Week.Rows.Remove(Friday);
                    if (string.IsNullOrEmpty(oh.Saturday)) Week.Rows.Remove(Saturday);
                    if (string.IsNullOrEmpty(oh.Sunday)) Week.Rows.Remove(Sunday);
                }
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var cardViewModel = this.DataContext as CardViewModel;
            foreach (System.Collections.DictionaryEntry item in Resources)
            {
                if (item.Value is BindingMeta)
                {
                    (item.Value as BindingMeta).Source = cardViewModel != null ? cardViewModel.Card : null;
                }
            }

            if (DataContext is CardViewModel)
            {
                 Tidy();
            }
        }
    }
}
