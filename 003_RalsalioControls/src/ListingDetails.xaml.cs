/*
 * Once loaded, hides the card's image column when the details grid is narrower than IdealMinWidth
 * and shows it when wide enough.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for ListingDetails.xaml
    /// </summary>
    public partial class ListingDetails : CardDetails
    {
        public ListingDetails()
        {
            this.InitializeComponent();

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Lockdown();
        }

        protected override void Lockdown() 
        {
            // Each check writes the ShowImageColumn setting only when it differs from what the
            // width calls for, so a setting that already matches is left alone.
            if (this.DetailsGrid.ActualWidth < this.IdealMinWidth && CardDetails.GetShowImageColumn(this))
            {
                CardDetails.SetShowImageColumn(this, false);
                return;
            } 
            if (this.DetailsGrid.ActualWidth >= this.IdealMinWidth && !CardDetails.GetShowImageColumn(this))
            {
                CardDetails.SetShowImageColumn(this, true);
            }
        }
    }
}
