/*
 * An ItemsControl with no added behaviour; its template comes from the default style keyed to its
 * own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.UserAccess
{
	public class MultipleEmail : ItemsControl
	{  
		static MultipleEmail()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MultipleEmail), new FrameworkPropertyMetadata(typeof(MultipleEmail)));
		}
	}
}
