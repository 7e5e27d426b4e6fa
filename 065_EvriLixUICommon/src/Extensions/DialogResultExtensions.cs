using System.Windows.Forms;

namespace EvriLix.UICommon.Extensions
{
    public static class DialogResultExtensions
    {
        /// <summary>
        /// A dialog counts as cancelled when the user cancelled it or closed it without an answer.
        /// </summary>
        public static bool IsCancelResult(this DialogResult dialogResult)
            => dialogResult == DialogResult.Cancel || dialogResult == DialogResult.None;
    }
}
