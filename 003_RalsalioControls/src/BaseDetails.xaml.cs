/*
 * A CardDetails control that, once loaded, shows the image column only while its details grid is
 * at least IdealMinWidth wide.
 */
using Ralsalio;
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    public partial class BaseDetails : CardDetails
    {
        public BaseDetails()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Lockdown();
        }

		protected override void Lockdown()
		{
			// Each branch fires only when the flag disagrees with the width, so an unchanged state
			// writes nothing.
			if (this.DetailsGrid.ActualWidth < IdealMinWidth && GetShowImageColumn(this))
			{
				SetShowImageColumn(this, false);
			}
			else if (this.DetailsGrid.ActualWidth >= IdealMinWidth && !GetShowImageColumn(this))
			{
				SetShowImageColumn(this, true);
			}
		}
	}
}
