/*
 * Converter that narrows a bound card to Card.RealEstate. RealEstate values pass through, and
 * anything else, including null, returns DependencyProperty.UnsetValue so the binding uses its
 * fallback or default value.
 */
namespace Ralsalio.Controls {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(Ralsalio.Card.Base), typeof(Ralsalio.Card.RealEstate))]
    public class RealEstateCardConverter : IValueConverter {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if(value is Ralsalio.Card.RealEstate) {
                return value as Ralsalio.Card.RealEstate;
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Returns the value as a Card.Base, or null when it is not one.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return value as Ralsalio.Card.Base;
        }

        #endregion
    }
}
