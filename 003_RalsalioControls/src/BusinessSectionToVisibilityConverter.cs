/*
 * Sets the visibility of sections in a business card view, with the card as the binding value and
 * the section name as the parameter. Only OperatingHours is judged here. Every other section name,
 * and any value that is not a Business, is passed unchanged to BaseSectionToVisibilityConverter,
 * so its Description and Other rules still apply whenever the value is also a Base card.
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
    public class BusinessSectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (WpfUtil.IsInDesignMode)
            {
                return Visibility.Visible;
            }

            if (parameter is String && value is Ralsalio.Card.Business)
            {
                string section = parameter as string;

                Ralsalio.Card.Business card = value as Ralsalio.Card.Business;

                switch (section)
                {
                    case "OperatingHours":
                        // The hours count as absent when the hours object is null or all seven day
                        // strings are null or empty; a single filled day, such as only Monday,
                        // keeps the section visible.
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

            // Hours that are present fall through here as well, and the base converter then
            // returns Visible for them. A new base converter is made on each call; it has no
            // fields, so nothing carries over between calls.
            return new BaseSectionToVisibilityConverter().Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
