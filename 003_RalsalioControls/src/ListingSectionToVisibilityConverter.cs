/*
 * Sets the visibility of sections in a listing card view, from the card as the binding value and
 * the section name as the parameter. It applies the same OperatingHours rule as the business
 * converter, but to a Listing. Any other section, or a value that is not a Listing, goes to
 * BaseSectionToVisibilityConverter, which covers Description and Other when the value is a Base
 * card.
 */
using Ralsalio.Card;
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Ralsalio.Controls
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class ListingSectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (WpfUtil.IsInDesignMode)
            {
                return Visibility.Visible;
            }

            if (parameter is String && value is Ralsalio.Card.Listing)
            {
                string section = parameter as string;

                Ralsalio.Card.Listing card = value as Ralsalio.Card.Listing;

                switch (section)
                {
                    case "OperatingHours":
                        // Collapsed when the hours object is missing or no day has text; for
                        // example, a Sunday of "" with every other day null still hides the
                        // section.
                        if (card.OperatingHours == null ||
                           (string.IsNullOrEmpty(card.OperatingHours.Monday)
                            && string.IsNullOrEmpty(card.OperatingHours.Tuesday)
                            && string.IsNullOrEmpty(card.OperatingHours.Wednesday)
                            && string.IsNullOrEmpty(card.OperatingHours.Thursday)
                            && string.IsNullOrEmpty(card.OperatingHours.Friday)
                            && string.IsNullOrEmpty(card.OperatingHours.Saturday)
                            && string.IsNullOrEmpty(card.OperatingHours.Sunday)))
                        {
                            return Visibility.Collapsed;
                        }
                        break;

                    default:
                        break;
                }
            }

            // Reached for shown hours and for every other section name; for OperatingHours the
            // base switch has no case, so it returns Visible.
            return new BaseSectionToVisibilityConverter().Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
