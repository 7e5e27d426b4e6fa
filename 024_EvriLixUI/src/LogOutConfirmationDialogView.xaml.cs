/*
 * Code-behind for a confirmation window that is sized and placed inside its owner window with a
 * fixed margin, and that closes on cancel.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class LogOutConfirmationDialogView : Window
{
    private const int OWNER_WINDOW_MARGIN = 16;
    public LogOutConfirmationDialogView()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Owner must be set before the window is shown, or reading Owner here throws. For example, a
    /// 400-wide owner gives a 368-wide dialog placed 16 in from the owner's left edge.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        Width = Owner.Width - OWNER_WINDOW_MARGIN * 2;
        Height = Owner.Height - OWNER_WINDOW_MARGIN * 2;
        Top = Owner.Top + OWNER_WINDOW_MARGIN;
        Left = Owner.Left + OWNER_WINDOW_MARGIN;

        base.OnSourceInitialized(e);
    }

    private void CancelClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
