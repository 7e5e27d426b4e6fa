/*
 * Dialog code-behind on LockerDialogWindow; its constructor only loads the XAML-declared content.
 */
using System.Windows;
using EvriLix.UIControls.Styles.Controls;

namespace EvriLix.Readonly
{
    public partial class UpgradeView : LockerDialogWindow
    {
        public UpgradeView()
        {
            InitializeComponent();
        }
    }
}
