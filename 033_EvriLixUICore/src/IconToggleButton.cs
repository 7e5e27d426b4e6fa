/*
 * Adds an Image dependency property to a toggle button, storing an image source for its template
 * to display. Checked-state handling stays with ToggleButton.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace EvriLix.UI.Core {
	public class IconToggleButton: ToggleButton {
		/* ImageSource */

		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
			"Image",
			typeof(ImageSource),
			typeof(IconToggleButton),
			new UIPropertyMetadata(null)
		);

		public ImageSource Image {
			get { return (ImageSource) GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}
	}
}
