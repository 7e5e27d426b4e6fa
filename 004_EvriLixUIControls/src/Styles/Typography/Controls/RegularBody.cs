using System.Windows.Controls;

namespace EvriLix.UIControls.Styles.Typography.Controls
{
    /// <summary>
    /// Body text.
    /// </summary>
    public class RegularBody : TextBlockBase
    {
        public RegularBody()
        {
            FontSize = 14;
        }
    }
}
