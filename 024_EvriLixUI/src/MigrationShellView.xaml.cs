using System.Windows.Controls;

namespace EvriLix.UI
{
    /// <summary>
    /// Interaction logic for MigrationShellView.xaml
    /// </summary>
    public partial class MigrationShellView : UserControl
    {
        public MigrationShellView()
        {
            InitializeComponent();
        }
    }
}
