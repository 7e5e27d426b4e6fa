/*
 * Code-behind for an upload warning window whose only button handler closes it.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class HugeUploadWarningDialogView : Window
{
    public HugeUploadWarningDialogView()
    {
        InitializeComponent();
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
