/*
 * Hyperlink subclass whose static constructor points its default style key at this type, so a
 * theme style written for it applies.
 */
using System.Windows.Documents;

namespace EvriLix.Styles.Typography.Controls
{
    public class Hyperlink : System.Windows.Documents.Hyperlink
    {
        static Hyperlink()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Hyperlink), new System.Windows.FrameworkPropertyMetadata(typeof(Hyperlink)));
        }
    }
}
