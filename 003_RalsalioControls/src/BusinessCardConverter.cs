/*
 * Binding converter that passes a card through only when it is a Business and hands values back
 * typed as Base.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ralsalio.Card;

namespace Ralsalio.Controls
{
	[ValueConversion(typeof(Base), typeof(Business))]
	public class BusinessCardConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Business)
				return value as Business;

			// UnsetValue tells WPF the conversion produced no value, so the binding falls back to
			// its fallback or default value.
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value as Base;
		}
	}
}
