using System.Windows.Controls;
using DevExpress.Xpf.Editors.Helpers;

namespace EvriLix.UIControls.Styles.Typography.Controls
{
    /// <summary>
    /// The base of the typography text blocks; tells whether its text is shown trimmed.
    /// </summary>
    public class TextBlockBase : TextBlock
    {
        public bool IsTextTrimmed
        {
            get
            {
                TextBlockService.UpdateIsTextTrimmed(this, true, true);
                return TextBlockService.GetIsTextTrimmed(this);
            }
        }
    }
}
