using System.Windows.Controls;

namespace EvriLix.MigrationUI.Views
{
    public partial class LockerMigrationStatusView : UserControl
    {
        public LockerMigrationStatusView()
        {
            InitializeComponent();
        }
    }
}
