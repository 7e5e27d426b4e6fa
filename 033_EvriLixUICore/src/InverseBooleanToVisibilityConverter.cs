/*
 * Converts true to Collapsed and false to Visible by running the stock
 * BooleanToVisibilityConverter and flipping its result.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvriLix.UI.Core {
	public class InverseBooleanToVisibilityConverter: IValueConverter {
		private readonly BooleanToVisibilityConverter _converter = new BooleanToVisibilityConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			var result = _converter.Convert(value, targetType, parameter, culture) as Visibility?;
			return result == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// The inner converter gives true for Visible, so negating yields false; any other
			// visibility yields true.
			var result = _converter.ConvertBack(value, targetType, parameter, culture) as bool?;
			return !(result ?? false);
		}
	}
}
