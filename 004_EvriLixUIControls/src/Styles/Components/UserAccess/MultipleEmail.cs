/*
 * Declares an items control with no logic of its own; the base class supplies its items and a
 * default style keyed to its type supplies its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UIControls.Styles.Components.UserAccess
{
    public class MultipleEmail : ItemsControl
    {
        static MultipleEmail()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultipleEmail), new FrameworkPropertyMetadata(typeof(MultipleEmail)));
        }
    }
}
