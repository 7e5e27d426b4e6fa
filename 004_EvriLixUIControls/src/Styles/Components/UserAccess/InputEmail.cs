/*
 * Declares a control with no logic of its own, whose look comes from the default style keyed to
 * its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UIControls.Styles.Components.UserAccess
{
    public class InputEmail : Control
    {
        static InputEmail()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputEmail), new FrameworkPropertyMetadata(typeof(InputEmail)));
        }
    }
}
