using System.Windows.Controls;

namespace EvriLix.MigrationUI.Views
{
    public partial class LegacyKeysNotMigratedView : UserControl
    {
        public LegacyKeysNotMigratedView()
        {
            InitializeComponent();
        }
    }
}
