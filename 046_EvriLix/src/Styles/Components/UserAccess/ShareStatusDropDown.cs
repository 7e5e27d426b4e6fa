/*
 * A ComboBox whose only change is looking up its default style under its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.UserAccess
{
	public class ShareStatusDropDown : ComboBox
	{
		static ShareStatusDropDown()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ShareStatusDropDown), new FrameworkPropertyMetadata(typeof(ShareStatusDropDown)));
			
		}
	}
}
