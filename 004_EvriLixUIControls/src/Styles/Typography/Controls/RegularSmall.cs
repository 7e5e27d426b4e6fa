using System.Windows.Controls;

namespace EvriLix.UIControls.Styles.Typography.Controls
{
    /// <summary>
    /// Small body text.
    /// </summary>
    public class RegularSmall : TextBlockBase
    {
        public RegularSmall()
        {
            FontSize = 12;
        }
    }
}
