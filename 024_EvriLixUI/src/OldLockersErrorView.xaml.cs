/*
 * Code-behind for the old-lockers error screen; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class OldLockersErrorView : UserControl {
    public OldLockersErrorView() {
        InitializeComponent();
    }
}
