/*
 * Holds the body text for a forbidden-action warning dialog as a bindable property that starts
 * empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.UI.Core;

namespace EvriLix.UI.Dialogs.ViewModels;

public partial class ForbiddenActionWarningDialogViewModel : BaseViewModel
{
    [ObservableProperty]
    private string _warningBody = string.Empty;
}
