/*
 * Summary view for an agent and their agency. Clicking either top image runs Commands.Scroll
 * toward the element held in AgencyJumpTo or AgentJumpTo. E-mail links get a "mailto:" prefix when
 * it is missing and are passed to NetUtil.Email. Both jump targets are dependency properties, so
 * they can be set by binding or in markup, and they default to null.
 */
namespace Ralsalio.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for RealEstateAgentSummary.xaml
    /// </summary>
    public partial class RealEstateAgentSummary : UserControl {

        /// <summary>
        /// Registered with a null default, so the matching image click does nothing until a target
        /// is supplied.
        /// </summary>
        public static readonly DependencyProperty AgencyJumpToProperty =
            DependencyProperty.Register("AgencyJumpTo", typeof(IInputElement), typeof(RealEstateAgentSummary), new UIPropertyMetadata(null));

        public static readonly DependencyProperty AgentJumpToProperty =
            DependencyProperty.Register("AgentJumpTo", typeof(IInputElement), typeof(RealEstateAgentSummary), new UIPropertyMetadata(null));

        public IInputElement AgencyJumpTo {
            get { return (IInputElement)GetValue(AgencyJumpToProperty); }
            set { SetValue(AgencyJumpToProperty, value); }
        }

        public IInputElement AgentJumpTo {
            get { return (IInputElement)GetValue(AgentJumpToProperty); }
            set { SetValue(AgentJumpToProperty, value); }
        }

        public RealEstateAgentSummary() {
            this.InitializeComponent();
        }

        private void AgencyTopImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if(AgencyJumpTo != null) {
                // The target element is the command parameter and this control is the command
                // target.
                Commands.Scroll.Execute(AgencyJumpTo, this);
            }
        }

        private void AgentTopImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if(AgentJumpTo != null) {
                Commands.Scroll.Execute(AgentJumpTo, this);
            }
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
    }
}
