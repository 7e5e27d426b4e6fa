/*
 * Declares a combo box with no logic of its own, so selection behaviour comes from ComboBox and
 * its look from a default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UIControls.Styles.Components.UserAccess
{
    public class ShareStatusDropDown : ComboBox
    {
        static ShareStatusDropDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShareStatusDropDown), new FrameworkPropertyMetadata(typeof(ShareStatusDropDown)));
        }
    }
}
