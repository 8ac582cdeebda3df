/*
 * Picks the "TagsPanel" template for card items inside a FrameworkElement container, and returns
 * null for anything else.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls;

public class TagsSelector : DataTemplateSelector {
    public override DataTemplate SelectTemplate(object Item, DependencyObject Container) {
        Ralsalio.Card.Base ? Card = null;
        FrameworkElement? window = null;

        if (Item != null && Item is Ralsalio.Card.Base) {
            Card = Item as Ralsalio.Card.Base;
        }

        if (Container is FrameworkElement) {
            window = Container as FrameworkElement;
        }

        if (Card != null && window != null) {
            // FindResource searches up the element tree and then the application resources, and
            // throws if the key is absent.
            return window.FindResource("TagsPanel") as DataTemplate;
        }
        return null;
    }
}
