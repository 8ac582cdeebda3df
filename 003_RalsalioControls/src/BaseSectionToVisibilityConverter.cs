/*
 * Decides whether a named section of a card view is shown: a WPF binding supplies the card as the
 * value and the section name as the converter parameter, and receives Visible or Collapsed. The
 * other section converters fall back to this one, so a section is collapsed here only when the
 * value is a Base card and its named section has no content.
 */
using Ralsalio.Card;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Ralsalio.Controls
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class BaseSectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // In the designer every section stays visible, whatever the bound value.
            if (WpfUtil.IsInDesignMode)
            {
                return Visibility.Visible;
            }

            if (parameter is String && value is Ralsalio.Card.Base)
            {
                string section = parameter as string;

                Ralsalio.Card.Base card = value as Ralsalio.Card.Base;

                switch (section)
                {
                    case "Description":
                        // Only two nulls hide the section; an empty string in either description
                        // counts as content and keeps it visible.
                        if(card.DescriptionShort == null && card.DescriptionLong == null)
                            return Visibility.Collapsed;
                        break;
                    case "Other":
                        if (card.ListCategories.Count <= 0)
                            return Visibility.Collapsed;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                return Visibility.Visible;
            }

            return Visibility.Visible;

        }

        /// <summary>
        /// The binding can only be one-way, because pushing a value back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
