using System.Windows.Controls;
using System.Windows.Media;

namespace EvriLix.UIControls.Styles.Typography.Controls
{
    /// <summary>
    /// Small secondary text, dimmed.
    /// </summary>
    public class DimmedSmall : TextBlockBase
    {
        public DimmedSmall()
        {
            FontSize = 12;
            Foreground = Brushes.Gray;
        }
    }
}
