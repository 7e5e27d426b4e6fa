/*
 * Picks one of the Avatar1Brush to Avatar21Brush application resources for a text by summing its
 * UTF-8 bytes modulo the colour count, so the same text always looks up the same brush key.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace EvriLix.UI.Core.Converters {
	[ValueConversion(typeof(string), typeof(Brush))]
	public class AvatarBrushConverter: IValueConverter {
		private const int AvatarColorCount = 21;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			string? text = value as string;

			if (string.IsNullOrWhiteSpace(text)) {
				return Application.Current.FindResource("Avatar1Brush");
			}

			int index = ComputeColorIndex(text, AvatarColorCount);
			return Application.Current.FindResource($"Avatar{index + 1}Brush");
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Example: "Ab" gives bytes 65 and 98, which sum to 163, and 163 % 21 = 16, so Convert
		/// looks up Avatar17Brush.
		/// </summary>
		public static int ComputeColorIndex(string text, int colorCount) {
			int sum = 0;
			foreach (var b in Encoding.UTF8.GetBytes(text))
				sum += b;
			return sum % colorCount;
		}
	}
}
