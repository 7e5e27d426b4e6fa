/*
 * Code-behind for a user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class UserQuotaInfoView : UserControl
{
    public UserQuotaInfoView()
    {
        InitializeComponent();
    }
}
