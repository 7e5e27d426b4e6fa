/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace EvriLix.CloudShareWizard.Views;

public partial class CloudShareWizardContainerView : UserControl
{
    public CloudShareWizardContainerView()
    {
        InitializeComponent();
    }
}
