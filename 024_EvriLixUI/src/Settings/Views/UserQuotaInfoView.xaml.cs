/*
 * Code-behind for the quota view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace EvriLix.UI.Settings.Views;

public partial class UserQuotaInfoView : UserControl
{
    public UserQuotaInfoView()
    {
        InitializeComponent();
    }
}
