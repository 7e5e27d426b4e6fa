using System.Windows;
using System.Windows.Controls;
using EvriLix.UI.Migration.ViewModels;

namespace EvriLix.UI.Migration.Views;

public partial class MigrationView : UserControl
{
	public MigrationView()
	{
		InitializeComponent();

		Loaded += OnLoaded;
	}

	/// <summary>
	/// Visibility is only known once the view is loaded, so the focus choice waits for Loaded; only
	/// the visible title can take focus.
	/// </summary>
	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// Focus the normal title by default, so it could be used for accessibility scenarios
		// In case of an error the normal title will not be visible and error title will be focused

		if (ErrorTitle.IsVisible)
		{
            ErrorTitle.Focus();
        }
		else
		{
            NormalTitle.Focus();
        }
    }
}
