/*
 * Agent view whose hyperlink clicks go to NetUtil: e-mail links through EmailHyperlink_Click,
 * other links through Hyperlink_Click together with the bound card.
 */
namespace Ralsalio.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for RealEstateAgent.xaml
    /// </summary>
    public partial class RealEstateAgent : UserControl {

        public RealEstateAgent() {
            this.InitializeComponent();
        }

        protected void EmailHyperlink_Click(object sender, RoutedEventArgs e) {
            if(sender is Hyperlink) {
                var hyperlink = (Hyperlink)sender;
                string s = hyperlink.NavigateUri.ToString();
                if(!s.Contains("mailto:")) {
                    s = string.Format("{0}{1}", "mailto:", s);
                }
                NetUtil.Email(s);
            }
        }

        protected void Hyperlink_Click(object sender, RoutedEventArgs e) {
            // The click is ignored unless DataContext is a Card.Base, because RedirectUrl takes
            // that card.
            if(sender is Hyperlink && DataContext is Ralsalio.Card.Base) {
                var hyperlink = (Hyperlink)sender;
                NetUtil.RedirectUrl(DataContext as Ralsalio.Card.Base, hyperlink.NavigateUri.ToString(), false);
            }
        }
    }
}
