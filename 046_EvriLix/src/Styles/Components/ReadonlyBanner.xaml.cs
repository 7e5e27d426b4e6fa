/*
 * Code-behind for the read-only banner; it only loads its XAML.
 */
using System.Windows.Controls;

namespace EvriLix.Styles.Components
{
    public partial class ReadonlyBanner : UserControl
    {
        public ReadonlyBanner()
        {
            this.InitializeComponent();
        }
    }
}
