/*
 * Code-behind that only loads this dialog's XAML; it defines no handlers.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class LargeDeleteDialogView : Window
{
    public LargeDeleteDialogView()
    {
        InitializeComponent();
    }
}
