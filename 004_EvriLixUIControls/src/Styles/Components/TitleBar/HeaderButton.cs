using System.Windows.Controls;

namespace EvriLix.UIControls.Styles.Components.TitleBar
{
    /// <summary>
    /// Button of the header bar (the lock button).
    /// </summary>
    public class HeaderButton : Button
    {
    }
}
