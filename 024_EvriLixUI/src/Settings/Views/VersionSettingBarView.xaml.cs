/*
 * Opens the support tools when the version bar is clicked while Ctrl+Shift is held, unless the
 * click lands inside a button. The view model in DataContext does the actual opening.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using EvriLix.UI.Settings.ViewModels;

namespace EvriLix.UI.Settings.Views;

public partial class VersionSettingBarView : UserControl
{
    public VersionSettingBarView()
    {
        InitializeComponent();
    }

    private void OnVersionBarMouseDown(object sender, MouseButtonEventArgs e)
    {
        // The modifiers must be exactly Ctrl+Shift, so Ctrl+Shift+Alt or only one of the two keys
        // does nothing.
        if (Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
        {
            return;
        }

        if (IsWithinButton(e.OriginalSource as DependencyObject))
        {
            return;
        }

        if (this.DataContext is VersionSettingBarViewModel viewModel)
        {
            viewModel.OpenSupportTools();
        }
    }

    private static bool IsWithinButton(DependencyObject? source)
    {
        DependencyObject? current = source;
        while (current != null)
        {
            if (current is ButtonBase)
            {
                return true;
            }

            // The walk follows visual parents only; a source that is not a Visual, such as a text
            // Run, ends the walk and counts as outside any button.
            current = current is Visual ? VisualTreeHelper.GetParent(current) : null;
        }

        return false;
    }
}
