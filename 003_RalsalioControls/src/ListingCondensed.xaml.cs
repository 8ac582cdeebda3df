/*
 * Defines a user control that loads its XAML and exposes a bubbling routed event, ShowSummary,
 * handled through CardEventHandler delegates.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for ListingCondensed.xaml
    /// </summary>
    public partial class ListingCondensed : UserControl
    {
        /// <summary>
        /// Bubble routing lets ancestor elements handle the event; the wrapper below just adds and
        /// removes handlers on this registration.
        /// </summary>
        public static readonly RoutedEvent ShowSummaryEvent =
            EventManager.RegisterRoutedEvent(
            "ShowSummaryEvent", 
            RoutingStrategy.Bubble,
            typeof(CardEventHandler), 
            typeof(ListingCondensed));
        
        public event CardEventHandler ShowSummary
        {
            add { AddHandler(ShowSummaryEvent, value); }
            remove { RemoveHandler(ShowSummaryEvent, value); }
        }
        public ListingCondensed()
        {
            this.InitializeComponent();
        }
    }
}
