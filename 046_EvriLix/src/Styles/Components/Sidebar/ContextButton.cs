using System.Windows.Controls;

namespace EvriLix.Styles.Components.Sidebar
{
    /// <summary>
    /// Sidebar button that shows a value and acts on a click, such as the locker's location.
    /// </summary>
    public class ContextButton : Button
    {
    }
}
