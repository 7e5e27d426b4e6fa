/*
 * Window whose code-behind does nothing beyond loading its XAML.
 */
using System.Windows;

namespace EvriLix.UI.DebugHelpers.Views;

public partial class CorruptPlaceholderView : Window
{
	public CorruptPlaceholderView()
	{
		InitializeComponent();
	}
}
