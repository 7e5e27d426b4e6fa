/*
 * Extends the text box with watermark, description, icon and error text properties for its
 * template to show. Setting Description or ErrorText also recomputes a privately set flag,
 * IsDescriptionShown or IsErrorShown, which is true while that text is non-empty. Templates can
 * bind or trigger on these flags instead of testing the strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace EvriLix.UI.Core {
	public class ExtendedTextBox : TextBox {
		public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
			"Watermark",
			typeof(string),
			typeof(ExtendedTextBox),
			new UIPropertyMetadata(null)
		);


		public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
			"Description",
			typeof(string),
			typeof(ExtendedTextBox),
			new UIPropertyMetadata(null, OnDescriptionChange)
		);


		public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
			"Icon",
			typeof(ImageSource),
			typeof(ExtendedTextBox),
			new UIPropertyMetadata(null)
		);

		public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register(
			"ErrorText",
			typeof(string),
			typeof(ExtendedTextBox),
			new UIPropertyMetadata(null, OnErrorTextChange)
		);

		public static readonly DependencyProperty IsErrorShownProperty = DependencyProperty.Register(
			"IsErrorShown",
			typeof(bool),
			typeof(ExtendedTextBox),
			new PropertyMetadata(false)
		);

		public static readonly DependencyProperty IsDescriptionShownProperty = DependencyProperty.Register(
			"IsDescriptionShown",
			typeof(bool),
			typeof(ExtendedTextBox),
			new PropertyMetadata(false)
		);


		public string Watermark {
			get => (string)GetValue(WatermarkProperty);
			set => SetValue(WatermarkProperty, value);
		}


		public string Description {
			get => (string)GetValue(DescriptionProperty);
			set => SetValue(DescriptionProperty, value);
		}

		/// <summary>
		/// Runs only when Description actually changes. Null and empty both clear
		/// IsDescriptionShown, so the flag stays false until a non-empty value arrives, matching
		/// its registered default.
		/// </summary>
		private static void OnDescriptionChange(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is not ExtendedTextBox) return;

			((ExtendedTextBox)d).IsDescriptionShown = !string.IsNullOrEmpty((string)e.NewValue);
		}


		public ImageSource Icon {
			get => (ImageSource)GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}


		public string ErrorText {
			get => (string)GetValue(ErrorTextProperty);
			set => SetValue(ErrorTextProperty, value);
		}

		/// <summary>
		/// Follows the same rule as OnDescriptionChange: an ErrorText of "Invalid" sets
		/// IsErrorShown to true, and setting it back to null or empty sets it to false.
		/// </summary>
		private static void OnErrorTextChange(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is not ExtendedTextBox) return;

			((ExtendedTextBox)d).IsErrorShown = !string.IsNullOrEmpty((string)e.NewValue);
		}

		/// <summary>
		/// This is set only from OnErrorTextChange, and the private setter keeps callers from
		/// setting it through this property.
		/// </summary>
		public bool IsErrorShown {
			get => (bool)GetValue(IsErrorShownProperty);
			private set => SetValue(IsErrorShownProperty, value);
		}

		public bool IsDescriptionShown {
			get => (bool)GetValue(IsDescriptionShownProperty);
			private set => SetValue(IsDescriptionShownProperty, value);
		}
	}
}
