/*
 * Code-behind for a XAML view that only loads its markup through InitializeComponent.
 */
using System.Windows;

namespace EvriLix.UI.Sharing.Views;

public partial class CopyLinkView
{
    public CopyLinkView()
    {
        InitializeComponent();
    }
}
