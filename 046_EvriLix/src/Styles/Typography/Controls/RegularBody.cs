using System.Windows.Controls;

namespace EvriLix.Styles.Typography.Controls
{
    /// <summary>
    /// Body text of regular weight.
    /// </summary>
    public class RegularBody : TextBlock
    {
    }
}
