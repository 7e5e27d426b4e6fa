/*
 * Code-behind for a XAML view that only loads its markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace EvriLix.UI.Sharing.Views;

public partial class ManageAccessMainContent
{
    public ManageAccessMainContent()
    {
        InitializeComponent();
    }
}
