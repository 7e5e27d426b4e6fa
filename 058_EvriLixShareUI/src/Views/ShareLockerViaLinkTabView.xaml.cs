using System.Windows;
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views;

/// <summary>
/// The copy buttons put the link or the security code on the clipboard; the view model's LinkCopied and
/// CodeCopied record it.
/// </summary>
public partial class ShareLockerViaLinkTabView : UserControl
{
    public ShareLockerViaLinkTabView()
    {
        InitializeComponent();
    }

    private void CopyLink(object sender, RoutedEventArgs e) => Clipboard.SetText(Url.Text);

    private void CopyCode(object sender, RoutedEventArgs e) => Clipboard.SetText(SecurityCode.Text);
}
