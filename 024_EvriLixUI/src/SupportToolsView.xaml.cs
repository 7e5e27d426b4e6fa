/*
 * Code-behind for a window; the constructor only loads its XAML content.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class SupportToolsView : Window
{
    public SupportToolsView()
    {
        InitializeComponent();
    }
}
