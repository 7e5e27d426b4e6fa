/*
 * Sizes and places a log-out confirmation window over its owner, inset on every side, and closes
 * it on cancel.
 */
using System.Windows;

namespace EvriLix.UI.Dialogs.Views;
public partial class LogOutConfirmationDialogView : Window
{
    private const int OWNER_WINDOW_MARGIN = 16;

    public LogOutConfirmationDialogView()
    {
        InitializeComponent();
    }
    
    protected override void OnSourceInitialized(EventArgs e)
    {
        // Owner must be set before the window is shown. For example, a 400x300 owner gives a
        // 368x268 dialog placed 16 pixels in from its corner.
        Width = Owner.Width - 2 * OWNER_WINDOW_MARGIN;
        Height = Owner.Height - 2 * OWNER_WINDOW_MARGIN;

        Top = Owner.Top + OWNER_WINDOW_MARGIN;
        Left = Owner.Left + OWNER_WINDOW_MARGIN;

        base.OnSourceInitialized(e);
    }
    
    private void CancelClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
