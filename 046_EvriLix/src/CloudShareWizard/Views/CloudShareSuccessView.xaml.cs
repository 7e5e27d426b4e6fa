using System.Windows.Controls;

namespace EvriLix.CloudShareWizard.Views;

/// <summary>
/// Interaction logic for CloudShareSuccessView.xaml
/// </summary>
public partial class CloudShareSuccessView : UserControl
{
    public CloudShareSuccessView()
    {
        // Loads the XAML-declared controls; nothing named exists before this call.
        InitializeComponent();
    }
}
