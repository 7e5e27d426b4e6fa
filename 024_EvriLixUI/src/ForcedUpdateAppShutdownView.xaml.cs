using System.Windows.Controls;

namespace EvriLix.UI;

public partial class ForcedUpdateAppShutdownView : UserControl
{
    public ForcedUpdateAppShutdownView()
    {
        InitializeComponent();
    }
}
