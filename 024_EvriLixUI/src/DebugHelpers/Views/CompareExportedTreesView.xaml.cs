/*
 * Window whose code-behind only loads its XAML through InitializeComponent.
 */
using System.Windows;

namespace EvriLix.UI.DebugHelpers.Views;

public partial class CompareExportedTreesView : Window
{
	public CompareExportedTreesView()
	{
		InitializeComponent();
	}
}
