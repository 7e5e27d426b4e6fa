/*
 * A Button with no members of its own, whose look comes from the default style keyed by InfoButton
 * in its static constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.General
{
    public class InfoButton : Button
    {
        static InfoButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoButton), new FrameworkPropertyMetadata(typeof(InfoButton)));
        }
    }
}
