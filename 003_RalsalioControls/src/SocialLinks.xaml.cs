using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Lists the social network names of the card in the view model (its SocialLinks); networks the
    /// card leaves empty are left out, and the control collapses when there are none.
    /// </summary>
    public partial class SocialLinks : UserControl
    {
        public SocialLinks()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var card = DataContext is CardViewModel ? (DataContext as CardViewModel).Card : DataContext as Ralsalio.Card.Base;
            var links = new List<KeyValuePair<string, string>>();

            if (card != null && card.SocialLinks != null)
            {
                links = (from property in typeof(Ralsalio.Card.Items.SocialLinks).GetProperties()
                         where property.PropertyType == typeof(string) && property.CanRead && property.GetIndexParameters().Length == 0
                         let value = property.GetValue(card.SocialLinks, null) as string
                         where !string.IsNullOrWhiteSpace(value)
                         select new KeyValuePair<string, string>(property.Name, value)).ToList();
            }

            Links.ItemsSource = links;
            Visibility = links.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
