using System.Windows.Controls;

namespace EvriLix.Styles.Typography.Controls
{
    /// <summary>
    /// Small, dimmed text of the views (hints, secondary lines).
    /// </summary>
    public class DimmedSmall : TextBlock
    {
    }
}
