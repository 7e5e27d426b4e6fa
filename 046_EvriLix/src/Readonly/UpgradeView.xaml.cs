using System.Windows;
using EvriLix.Styles.Controls;
using EvriLix.ViewModels.Readonly;

namespace EvriLix.Readonly
{
    public partial class UpgradeView : LockerDialogWindow
    {
        public UpgradeView()
        {
            // Loads the XAML; Caliburn.Micro matches the Upgrade button by name.
            InitializeComponent();
        }
    }
}
