/*
 * Holds the header and body text a migration warning dialog shows; both start as empty strings.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using EvriLix.UI.Core;

namespace EvriLix.UI.Dialogs.ViewModels;

public partial class MigrationWarningDialogViewModel : BaseViewModel
{
    [ObservableProperty]
    private string _warningBody = string.Empty;

    [ObservableProperty]
    private string _warningHeader = string.Empty;
}
