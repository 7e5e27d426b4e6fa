using System.Windows.Controls.Primitives;

namespace EvriLix.UIControls.Styles.Components.General
{
    /// <summary>
    /// On/off switch of the settings view; its checked state is the setting's value.
    /// </summary>
    public class Switch : ToggleButton
    {
    }
}
