/*
 * Adds an Image dependency property to a standard button, storing an image source for the button's
 * template to display. It adds no other behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriLix.UI.Core {
	public class IconButton: Button {
		/* ImageSource */

		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
			"Image",
			typeof(ImageSource),
			typeof(IconButton),
			new UIPropertyMetadata(null)
		);

		public ImageSource Image {
			get { return (ImageSource) GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}
	}
}
