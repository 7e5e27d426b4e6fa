/*
 * Opens the support tools when the version bar is clicked with Control and Shift held, unless the
 * click lands on a button; the DataContext must be a VersionSettingBarViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace EvriLix.UI;

public partial class VersionSettingBarView : UserControl
{
    public VersionSettingBarView()
    {
        InitializeComponent();
    }

    private void OnVersionBarMouseDown(object sender, MouseButtonEventArgs e)
    {
        // The comparison is exact, so Control+Shift+Alt, for example, does not match.
        if (Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
        {
            return;
        }

        if (IsWithinButton(e.OriginalSource as DependencyObject))
        {
            return;
        }

        if (DataContext is VersionSettingBarViewModel viewModel)
        {
            viewModel.OpenSupportTools();
        }
    }

    private static bool IsWithinButton(DependencyObject? source)
    {
        while (source != null)
        {
            if (source is ButtonBase)
            {
                return true;
            }

            // A non-visual element such as a text run ends the walk, which then counts as outside
            // any button.
            source = source is Visual ? VisualTreeHelper.GetParent(source) : null;
        }

        return false;
    }
}
