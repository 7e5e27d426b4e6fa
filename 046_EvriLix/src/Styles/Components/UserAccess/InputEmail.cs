/*
 * A bare WPF control whose look comes wholly from the default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.UserAccess
{
	public class InputEmail : Control
	{
		static InputEmail()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(InputEmail), new FrameworkPropertyMetadata(typeof(InputEmail)));
		}
	}
}
