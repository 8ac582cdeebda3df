/*
 * Code-behind for a user control whose hyperlink clicks either open the mail client or go through
 * a redirect helper that takes the control's data context.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Windows.Documents;
using Ralsalio.Card;

namespace Ralsalio.Controls {
	/// <summary>
	/// RealEstateAgency.xaml 的交互逻辑
	/// </summary>
	public partial class RealEstateAgency : System.Windows.Controls.UserControl {
		public RealEstateAgency() {
			InitializeComponent();
		}

		protected void EmailHyperlink_Click(object sender, RoutedEventArgs e) {
			if (sender is Hyperlink) {
				Hyperlink o = sender as Hyperlink;
				string url = o.NavigateUri.ToString();
				// Only a bare address gets the "mailto:" scheme put in front; text that already
				// contains it anywhere passes through unchanged.
				if (!url.Contains("mailto:")) url = string.Format("{0}{1}", "mailto:", url);
				NetUtil.Email(url);
			}
		}

		protected void Hyperlink_Click(object sender, RoutedEventArgs e) {
			// When the data context is not a Base, the click does nothing.
			if (sender is Hyperlink && this.DataContext is Base) {
				Hyperlink o = sender as Hyperlink;
				NetUtil.RedirectUrl(this.DataContext as Base, o.NavigateUri.ToString(), false);
			}
		}
	}
}
