/*
 * A member-less Control whose whole look comes from the default style keyed by its type in the
 * static constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.General
{
    public class BetaSign : Control
    {
        static BetaSign()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BetaSign), new FrameworkPropertyMetadata(typeof(BetaSign)));
        }
    }
}
