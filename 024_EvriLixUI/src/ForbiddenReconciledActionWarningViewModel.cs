/*
 * Holds the bindable body text of a reconciled-action warning.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class ForbiddenReconciledActionWarningViewModel : BaseViewModel
{
    [ObservableProperty]
    private string _warningBody = string.Empty;
}
