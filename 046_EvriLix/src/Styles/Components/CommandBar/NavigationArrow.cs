using System.Windows.Controls;

namespace EvriLix.Styles.Components.CommandBar
{
    /// <summary>
    /// The command bar's back and forward button.
    /// </summary>
    public class NavigationArrow : Button
    {
    }
}
