using System.Windows.Controls;

namespace EvriLix.CloudShareWizard.Views;

/// <summary>
/// Interaction logic for CloudShareConfirmView.xaml
/// </summary>
public partial class CloudShareConfirmView : UserControl
{
    public CloudShareConfirmView()
    {
        // Builds the controls declared in the XAML; named elements stay null until then.
        InitializeComponent();
    }
}
