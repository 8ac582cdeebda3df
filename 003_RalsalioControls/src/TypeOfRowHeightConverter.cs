/*
 * Turns a multi-binding of a value, a size and a minimum size into a GridLength, picking the full
 * size when the value's type matches the Type given as the converter parameter (or in design mode)
 * and the minimum otherwise. Null is returned when the parameter or inputs are unusable.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Ralsalio.Controls {
	public class TypeOfRowHeightConverter : IMultiValueConverter {
		object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			Type bindingType = parameter as Type;
			if(bindingType == null) {
				Debug.WriteLine(SR.Log(SR.DEBUG.TypeOfRowHeightConverter_NullType, new object[] { this, values, targetType, parameter, culture }));
				return null;
			}

			// A null value is allowed here and later falls through to the minimum size.
			if(values[1] == null || values[2] == null || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue || values[2] == DependencyProperty.UnsetValue) {
				Debug.WriteLine(SR.Log(SR.DEBUG.TypeOfRowHeightConverter_NullValues, new object[] { this, values, targetType, parameter, culture }));
				return null;
			}

			// Sizes of any other type reach the final return of null.
			if((values[1] is double || values[1] is int || values[1] is string) && (values[2] is double || values[2] is int || values[2] is string)) {
				object value = values[0];

				double size;
				if(!double.TryParse(values[1].ToString(), out size)) {
					Debug.WriteLine(SR.Log(SR.DEBUG.TypeOfRowHeightConverter_SetToSize, new object[] { this, values, targetType, parameter, culture }));
					return null;
				}

				double minSize;
				if(!double.TryParse(values[2].ToString(), out minSize)) {
					Debug.WriteLine(SR.Log(SR.DEBUG.TypeOfRowHeightConverter_SetToSize, new object[] { this, values, targetType, parameter, culture }));
					// If only the minimum fails to parse, the full size is used anyway.
					return new GridLength(size);
				}

				// Matches the exact type or a subclass, not an implemented interface; with
				// parameter typeof(Control), a Button value and size "40" give GridLength(40).
				if(WpfUtil.IsInDesignMode || value != null && (value.GetType().IsEquivalentTo(bindingType) || value.GetType().IsSubclassOf(bindingType))) {
					Debug.WriteLine(SR.Log(SR.DEBUG.TypeOfRowHeightConverter_SetToSizeValue, new object[] { this, values, targetType, parameter, culture }));
					return new GridLength(size);
				}

				Debug.WriteLine(SR.Log(SR.DEBUG.TypeOfRowHeightConverter_SetToMinSize, new object[] { this, values, targetType, parameter, culture }));

				return new GridLength(minSize);
			}

			return null;
		}

		object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
