using System.Windows.Controls;

namespace EvriLix.CloudShareWizard.Views;

/// <summary>
/// Interaction logic for CloudShareAuthenticationWaitView.xaml
/// </summary>
public partial class CloudShareAuthenticationWaitView : UserControl
{
    public CloudShareAuthenticationWaitView()
    {
        // Creates the XAML-declared controls; named elements are unset before this call.
        InitializeComponent();
    }
}
