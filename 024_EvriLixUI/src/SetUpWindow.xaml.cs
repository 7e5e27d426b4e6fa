/*
 * Code-behind for the set-up window that forwards its content-rendered, closed and
 * password-changed events to commands on its SetUpWindowViewModel data context.
 */
using System.CodeDom.Compiler;
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Runtime.ConstrainedExecution;

namespace EvriLix.UI;

public partial class SetUpWindow: Window
{
    public SetUpWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The cast throws InvalidCastException for any other DataContext type; WelcomeScreenViewModel
    /// assigns the set-up view model before showing the window.
    /// </summary>
    private SetUpWindowViewModel ViewModel => (SetUpWindowViewModel)DataContext;

    private void OnContentRendered(object sender, System.EventArgs e) => ViewModel.ContentRenderedCommand.Execute(null);

    private void OnClosed(object sender, System.EventArgs e) => ViewModel.ClosedCommand.Execute(null);

    private void OnPasswordChanged(object sender, RoutedEventArgs e) =>
        ViewModel.PasswordChangedCommand.Execute(((EvriLix.UI.Core.Controls.PasswordInput)sender).SecurePassword);
}
