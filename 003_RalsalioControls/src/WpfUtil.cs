/*
 * Supplies four multi-binding converters for WPF. One builds a Thickness from two or four numbers,
 * one subtracts later values from the first, one decides from two times and a duration whether an
 * item counts as marked, and one multiplies its inputs. The number converters accept a mix of int,
 * double and numeric string values. They skip, or give up on, what they cannot read. Every
 * converter here except the margin one checks WpfUtil.IsInDesignMode first and returns a fixed
 * value in the designer, and none of the four supports converting back.
 */
using System;
using System.Text;
using System.Windows;


namespace Ralsalio.Controls
{
    /// <summary>
    /// Builds a Thickness the way XAML margin shorthand does: two values give horizontal and
    /// vertical, and four give left, top, right and bottom.
    /// </summary>
    public class MarginConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double left = 0;
            double top = 0;
            double right = 0;
            double bottom = 0;
            // Set only when one of the two accepted shapes matched; any other count, or an element
            // of another type, ends in null.
            bool result = false;

            // Two values: the first goes to left and right and the second to top and bottom, so
            // (4, "8") gives Thickness(4, 8, 4, 8).
            if ((1 * 2) == values.Length
                && (values[0] is double || values[0] is int || values[0] is string)
                && (values[1] is double || values[1] is int || values[1] is string))
            {
                double x;
                if (values[0] is string)
                {
                    // A string that does not parse as a double under the current culture makes the
                    // whole conversion return null rather than a partial margin.
                    if (!double.TryParse((string)values[0], out x))
                    {
                        return null;
                    }
                }
                else
                {
                    x = System.Convert.ToDouble(values[0]);
                }
                double x2;
                if (values[1] is string)
                {
                    if (!double.TryParse((string)values[1], out x2))
                    {
                        return null;
                    }
                }
                else
                {
                    x2 = System.Convert.ToDouble(values[1]);
                }
                left = x;
                top = x2;
                right = x;
                bottom = x2;
                result = true;
            }
            // Four values map in the order left, top, right, bottom, so (1, 2, 3, 4) gives
            // Thickness(1, 2, 3, 4).
            if ((2 * 2) == values.Length
                && (values[0] is double || values[0] is int || values[0] is string)
                && (values[1] is double || values[1] is int || values[1] is string)
                && (values[2] is double || values[2] is int || values[2] is string)
                && (values[3] is double || values[3] is int || values[3] is string))
            {
                double x;
                if (values[0] is string)
                {
                    if (!double.TryParse((string)values[0], out x))
                    {
                        return null;
                    }
                }
                else
                {
                    x = System.Convert.ToDouble(values[0]);
                }
                double x2;
                if (values[1] is string)
                {
                    if (!double.TryParse((string)values[1], out x2))
                    {
                        return null;
                    }
                }
                else
                {
                    x2 = System.Convert.ToDouble(values[1]);
                }
                double x3;
                if (values[2] is string)
                {
                    if (!double.TryParse((string)values[2], out x3))
                    {
                        return null;
                    }
                }
                else
                {
                    x3 = System.Convert.ToDouble(values[2]);
                }
                double x4;
                if (values[3] is string)
                {
                    if (!double.TryParse((string)values[3], out x4))
                    {
                        return null;
                    }
                }
                else
                {
                    x4 = System.Convert.ToDouble(values[3]);
                }
                left = x;
                top = x2;
                right = x3;
                bottom = x4;
                result = true;
            }

            if (result)
            {
                return (object)(new Thickness(left, top, right, bottom));
            }
            return null;
        }

        /// <summary>
        /// Conversion is one-way; asking for the reverse throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Starts from the first readable value and subtracts each later readable value from it,
    /// skipping nulls and unparsable strings; (100, "20", 5.5) gives 100 - 20 - 5.5 = 74.5.
    /// </summary>
    public class SubtractionConverter : System.Windows.Data.IMultiValueConverter
    {

        object System.Windows.Data.IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The designer gets true instead of a number.
            if (WpfUtil.IsInDesignMode)
            {
                return true;
            }
            double? min = null;
            for (int i = 0; i < values.Length; i++)
            {

                object value = values[i];
                if (value != null)
                {
                    double? e = null;
                    if (value is int)
                    {
                        e = (double)((int)value);
                    }
                    else if (value is double)
                    {
                        e = (double)((double)value);
                    }
                    else if (value is string)
                    {
                        int number;
                        // Strings are tried as an int first and then as a double, so "12" and
                        // "12.5" are both accepted; either way e ends up a double.
                        if (int.TryParse((string)value, out number))
                        {
                            e = (double)number;
                        }
                        else
                        {
                            double number2;
                            if (double.TryParse((string)value, out number2))
                            {
                                e = number2;
                            }
                        }
                    }
                    if (e != null)
                    {
                        // The first value read becomes the starting amount rather than being
                        // subtracted from zero.
                        if (min is null)
                        {
                            min = e;
                        }
                        else
                        {
                            min = min - (double)e;
                        }
                    }
                }
            }
            // A nullable double; it is null when no input could be read.
            return min;
        }

        /// <summary>
        /// One-way only; ConvertBack throws.
        /// </summary>
        object[] System.Windows.Data.IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Expects exactly three values: a first time, a second time and a duration, each allowed to be
    /// null; any other count or type yields false.
    /// </summary>
    public class IsMarkedConverter : System.Windows.Data.IMultiValueConverter
    {
        object System.Windows.Data.IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The designer always sees false.
            if (WpfUtil.IsInDesignMode)
            {
                return false;
            }
            if (3 == values.Length
                && (null == values[0] || values[0] is DateTime)
                && (null == values[1] || values[1] is DateTime)
                && (null == values[2] || values[2] is TimeSpan))
            {
                DateTime? mark1 = (DateTime?)values[0];
                DateTime? mark2 = (DateTime?)values[1];
                TimeSpan? duration = (TimeSpan?)values[2];

                // A set first time marks the item at once, whatever the other two values are.
                if(mark1 != null)
                {
                    return true;
                }
                // Otherwise the item counts as marked only once the second time plus a positive
                // duration lies in the past: a second time of 10:00 with 30 minutes is marked
                // after 10:30 local time.
                if(mark2 != null && duration != null && duration.Value.TotalMinutes > 0)
                {
                    return (mark2.Value + duration.Value < DateTime.Now);
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// One-way only; ConvertBack throws.
        /// </summary>
        object[] System.Windows.Data.IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Multiplies every readable value together, skipping nulls, other types and unparsable
    /// strings, so (2, "3", null) gives 6.
    /// </summary>
    public class MultiplyConverter : System.Windows.Data.IMultiValueConverter
    {

        object System.Windows.Data.IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The designer gets true instead of a number.
            if (WpfUtil.IsInDesignMode)
            {
                return true;
            }
            double? min = null;
            foreach (object value in values)
            {

                double? e = null;
                if (value is double)
                {
                    e = (double)((double)value);
                }
                else if (value is int)
                {
                    // The int is widened to double when stored in e.
                    e = (int)value;
                }
                else if (value is string)
                {
                    double number;
                    if(double.TryParse((string)value, out number))
                    {
                        e = (double)number;
                    }
                }

                if (e != null)
                {
                    if (min is null)
                    {
                        min = e;
                    }
                    else
                    {
                        min = min * (double)e;
                    }
                }
            }
            // With nothing readable the result is the boxed int 0; any readable input gives a
            // boxed double.
            if(min is null)
            {
                return 0;
            }
            return (double)min;
        }

        /// <summary>
        /// One-way only; ConvertBack throws.
        /// </summary>
        object[] System.Windows.Data.IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
