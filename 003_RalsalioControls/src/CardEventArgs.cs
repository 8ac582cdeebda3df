using System.Windows;
using Ralsalio.Card;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Carries one card; the argument of CardEventHandler, which also serves routed events.
    /// </summary>
    public class CardEventArgs : RoutedEventArgs
    {
        public Base Card { get; private set; }

        public CardEventArgs(Base Card)
        {
            this.Card = Card;
        }
    }
}
