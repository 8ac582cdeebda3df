/*
 * Condensed real-estate view that declares a bubbling ShowSummary routed event with a
 * CardEventHandler signature. It sends e-mail hyperlink clicks to NetUtil.Email, adding "mailto:"
 * first when the text lacks it.
 */
namespace Ralsalio.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for RealEstateCondensed.xaml
    /// </summary>
    public partial class RealEstateCondensed : UserControl {

        /// <summary>
        /// The event is registered under the name "ShowSummaryEvent". Handlers attach through the
        /// ShowSummary wrapper, and because the event bubbles, ancestors of this control can handle
        /// it.
        /// </summary>
        public static readonly RoutedEvent ShowSummaryEvent =
    EventManager.RegisterRoutedEvent("ShowSummaryEvent", RoutingStrategy.Bubble,
    typeof(CardEventHandler), typeof(RealEstateCondensed));

        public event CardEventHandler ShowSummary {
            add { AddHandler(ShowSummaryEvent, value); }
            remove { RemoveHandler(ShowSummaryEvent, value); }
        }

        public RealEstateCondensed() {
            this.InitializeComponent();
        }

        private void EmailHyperlink_Click(object sender, RoutedEventArgs e) {
            if(sender is Hyperlink) {
                var hyperlink = (Hyperlink)sender;
                string s = hyperlink.NavigateUri.ToString();
                if(!s.Contains("mailto:")) {
                    s = string.Format("{0}{1}", "mailto:", s);
                }
                NetUtil.Email(s);
            }
        }
    }
}
