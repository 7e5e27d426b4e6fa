using System.Windows.Controls;

namespace EvriLix.Styles.Controls
{
    /// <summary>
    /// Button without a border or background, such as a popup's close button.
    /// </summary>
    public class FlatButton : Button
    {
    }
}
