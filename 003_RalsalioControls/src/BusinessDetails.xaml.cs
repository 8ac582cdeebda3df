/*
 * Details view for a business card that shows or hides the image column depending on how wide the
 * details grid is. The width is checked once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Ralsalio.Card;
using Ralsalio.Card.Items;
using Ralsalio.Sql;
using Binding = System.Windows.Data.Binding;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;
using ComboBox = System.Windows.Controls.ComboBox;

namespace Ralsalio.Controls
{
	/// <summary>
	/// Interaction logic for BusinessDetails.xaml
	/// </summary>
	public partial class BusinessDetails : CardDetails
	{
		public BusinessDetails()
		{
			this.InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Lockdown();
		}

		protected override void Lockdown()
		{
			// The attached ShowImageColumn flag changes only when it disagrees with the width. For
			// example, a grid narrower than IdealMinWidth with the column showing hides it, and a
			// width exactly equal to the minimum counts as wide.
			if (this.DetailsGrid.ActualWidth < IdealMinWidth && CardDetails.GetShowImageColumn(this))
				CardDetails.SetShowImageColumn(this, false);
			else if (this.DetailsGrid.ActualWidth >= IdealMinWidth && !CardDetails.GetShowImageColumn(this))
				CardDetails.SetShowImageColumn(this, true);
		}
	}
}
