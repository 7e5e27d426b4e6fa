/*
 * Code-behind for the update-in-progress screen; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class ForcedUpdateInProgressView : UserControl
{
    public ForcedUpdateInProgressView()
    {
        InitializeComponent();
    }
}
