/*
 * Code-behind for the invalid-user screen; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class InvalidUserView : UserControl {
    public InvalidUserView() {
        InitializeComponent();
    }
}
