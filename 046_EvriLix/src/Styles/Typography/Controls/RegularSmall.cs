using System.Windows.Controls;

namespace EvriLix.Styles.Typography.Controls
{
    /// <summary>
    /// Small text of regular weight.
    /// </summary>
    public class RegularSmall : TextBlock
    {
    }
}
