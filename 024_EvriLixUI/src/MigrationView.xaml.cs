/*
 * Code-behind for the migration control, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class MigrationView : UserControl {
    public MigrationView() {
        InitializeComponent();
    }
}
