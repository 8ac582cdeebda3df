/*
 * Shows a card's weekly operating hours in a table inside a zoomable scroll viewer and hides the
 * weekday rows that have no hours. The constructor snapshots every Week row before anything is
 * removed. On each data context change, the BindingMeta resources are first pointed at the card
 * and Tidy then rebuilds the table from that snapshot. The zoom members forward to
 * InformationScrollViewer, and ZoomMode records whether the last zoom action was a fit or a manual
 * step. The dynamic-control members do no work.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ralsalio.Card;
using Ralsalio.Card.Items;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for OperatingHoursSummary.xaml
    /// </summary>
    public partial class OperatingHoursSummary : UserControl, IDynamicControl, IZoomable
    {
        /// <summary>
        /// Always false, because the control only displays data and holds no edits.
        /// </summary>
        public bool Dirty
        {
            get { return false; }
        }
        public double Zoom
        {
            get { return InformationScrollViewer.Zoom; }
            set { InformationScrollViewer.Zoom = value; }
        }
        public double MaxZoom
        {
            get { return InformationScrollViewer.MaxZoom; }
            set { InformationScrollViewer.MaxZoom = value; }
        }
        public double MinZoom
        {
            get { return InformationScrollViewer.MinZoom; }
            set { InformationScrollViewer.MinZoom = value; }
        }
        public ZoomMode ZoomMode { get; set; }
        private readonly List<TableRow> allRows;
        public bool CanZoomFit
        {
            // True after IncreaseZoom or DecreaseZoom has switched the mode to Actual, and false
            // right after ZoomFit.
            get { return ZoomMode != ZoomMode.Fit; }
        }

        public OperatingHoursSummary()
        {
            InitializeComponent();
            // Taken before any Tidy call, because Tidy removes rows from Week.Rows and needs this
            // full set to put them back.
            allRows = new List<TableRow>(Week.Rows);
            // The control starts in Fit mode at zoom 110.
            ZoomFit();
        }
        /// <summary>
        /// Removes the row of each weekday with a null or empty hours string. All rows are
        /// restored first, so rows dropped for one card reappear if a later card has hours for that day.
        /// </summary>
        void Tidy()
        {
            // All rows are put back in their original order first, so each card starts from the
            // full week.
            Week.Rows.Clear();
            foreach (TableRow row in allRows)
                Week.Rows.Add(row);
            if (DataContext is CardViewModel)
            {
                CardViewModel model = DataContext as CardViewModel;
                if (model.Card != null)
                {
                    Ralsalio.Card.Items.OperatingHours hours = null;
                    try
                    {
                        // Dynamic access lets any card type that has an OperatingHours property
                        // work here, without a shared base type.
                        dynamic card = model.Card;
                        // A null or differently typed OperatingHours returns here and leaves all
                        // seven rows visible.
                        if (card.OperatingHours is Ralsalio.Card.Items.OperatingHours)
                            hours = card.OperatingHours as Ralsalio.Card.Items.OperatingHours;
                        else
                            return;
                    }
                    catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException) { return; } // Ah, the joys of dynamics... Catch a generic runtime error, so we can easily ignore a missing property.
                    // Each day is checked on its own; for example, if only Monday and Friday have
                    // text, the five other rows are removed and two remain.
                    if (string.IsNullOrEmpty(hours.Monday))
                        Week.Rows.Remove(Monday);
                    if (string.IsNullOrEmpty(hours.Tuesday))
                        Week.Rows.Remove(Tuesday);
                    if (string.IsNullOrEmpty(hours.Wednesday))
                        Week.Rows.Remove(Wednesday);
                    if (string.IsNullOrEmpty(hours.Thursday))
                        Week.Rows.Remove(Thursday);
                    if (string.IsNullOrEmpty(hours.Friday))
                        Week.Rows.Remove(Friday);
                    if (string.IsNullOrEmpty(hours.Saturday))
                        Week.Rows.Remove(Saturday);
                    if (string.IsNullOrEmpty(hours.Sunday))
                        Week.Rows.Remove(Sunday);
                }
            }
        }

        public bool DynamicControlReady()
        {
            // Always reports ready, and the cleanup and reset members below do nothing.
            return true;
        }
        public void DynamicControlCleanUp(IInputElement Target)
        {
        }
        public void DynamicControlReset(DependencyObject Target)
        {
        }

        public void DecreaseZoom()
        {
            // Switching to Actual makes CanZoomFit true again.
            ZoomMode = ZoomMode.Actual;
            InformationScrollViewer.DecreaseZoom();
        }
        public void IncreaseZoom()
        {
            ZoomMode = ZoomMode.Actual;
            InformationScrollViewer.IncreaseZoom();
        }
        public void ZoomFit()
        {
            ZoomMode = ZoomMode.Fit;
            // Fit sets a fixed zoom of 110 rather than measuring the content.
            InformationScrollViewer.Zoom = 110;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The resources are updated before Tidy, so the rows left visible bind to the new
            // card.
            foreach (System.Collections.DictionaryEntry entry in Resources)
            {
                if ((entry.Value is BindingMeta) && (DataContext is CardViewModel))
                    (entry.Value as BindingMeta).Source = (DataContext as CardViewModel).Card;
            }
            // A data context that is not a CardViewModel leaves the rows as they were.
            if (DataContext is CardViewModel)
                Tidy();
        }
        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel delta is subtracted from the offset, so rolling away scrolls up; for
            // example, an offset of 300 with a Delta of 120 becomes 180.
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.ContentVerticalOffset - e.Delta);
        }
    }
}
