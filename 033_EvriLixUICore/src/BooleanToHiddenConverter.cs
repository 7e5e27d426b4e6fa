/*
 * Converts a bool to Visible or Hidden instead of Collapsed, so a hidden element keeps its layout
 * space. It delegates to the stock BooleanToVisibilityConverter and swaps its Collapsed result for
 * Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvriLix.UI.Core {
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public sealed class BooleanToHiddenConverter: IValueConverter {
		public BooleanToHiddenConverter() {
		}

		private readonly BooleanToVisibilityConverter _converter = new BooleanToVisibilityConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			var result = _converter.Convert(value, targetType, parameter, culture) as Visibility?;
			return result == Visibility.Collapsed ? Visibility.Hidden : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// The inner converter gives true only for Visible, so Hidden converts back to false.
			var result = _converter.ConvertBack(value, targetType, parameter, culture) as bool?;
			return result ?? false;
		}
	}
}
