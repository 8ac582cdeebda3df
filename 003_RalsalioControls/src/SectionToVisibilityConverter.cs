/*
 * Chooses which section-visibility converter handles a card from its CardType: advertisements,
 * listings and rosters go to the listing converter, real estate to its own converter, and every
 * other type to the base converter. In the designer, or for a value that is not a Base card, it
 * returns Visible. Conversion is one-way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Ralsalio.Card;
using Ralsalio.Card.Items;

namespace Ralsalio.Controls
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class SectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (WpfUtil.IsInDesignMode)
                return Visibility.Visible;
            if (value is Base)
            {
                Base card = value as Base;
                switch (card.CardType)
                {
                    case CardType.Advertisement:
                    case CardType.Listing:
                    case CardType.Roster:
                        // A new converter instance is created on every call, and the original
                        // arguments are passed through unchanged.
                        return new ListingSectionToVisibilityConverter().Convert(value, targetType, parameter, culture);
                    case CardType.RealEstate:
                        return new RealEstateSectionToVisibilityConverter().Convert(value, targetType, parameter, culture);
                }
                return new BaseSectionToVisibilityConverter().Convert(value, targetType, parameter, culture);
            }
            return Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visibility cannot be turned back into a card, so two-way bindings fail here.
            throw new NotSupportedException();
        }
    }
}
