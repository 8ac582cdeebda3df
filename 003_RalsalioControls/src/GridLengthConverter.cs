/*
 * Turns a bound double into a WPF GridLength and back: -1 stands for one star, -2 for Auto, and
 * any other number for a pixel length.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Ralsalio;

namespace Ralsalio.Controls
{
    [ValueConversion(typeof(double), typeof(GridLength))]
    public class GridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value is treated like -1 and fills the remaining space as 1*.
            if (value == null)
            {
                return new GridLength(1, GridUnitType.Star);
            }
            if ((double)value == -1)
            {
                return new GridLength(1, GridUnitType.Star);
            }
            if ((double)value == -2)
            {
                return GridLength.Auto;
            }
            return (new GridLength((double)value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return -1.0;
            }
            GridLength gridLength = (GridLength)value;
            // Any star width, such as 2*, comes back as -1, so the star factor is lost on a round
            // trip.
            if (gridLength.GridUnitType == GridUnitType.Star)
            {
                return -1.0;
            }
            if (gridLength.IsAuto)
            {
                return -2.0;
            }
            return gridLength.Value;
        }
    }
}
