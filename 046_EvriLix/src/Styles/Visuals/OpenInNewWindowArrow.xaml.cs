/*
 * Code-behind that loads the arrow visual's markup.
 */
namespace EvriLix.Styles.Visuals
{
    public partial class OpenInNewWindowArrow
    {
        public OpenInNewWindowArrow()
        {
            InitializeComponent();
        }
    }
}
