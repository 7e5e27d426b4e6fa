/*
 * Code-behind that only loads this consent window's XAML-defined content.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class DeleteConsentDialogView : Window
{
    public DeleteConsentDialogView()
    {
        InitializeComponent();
    }
}
