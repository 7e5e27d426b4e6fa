/*
 * Holds the migration warning dialog's header and body text as change-notifying bindable
 * properties, with no further behaviour.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class MigrationWarningDialogViewModel : BaseViewModel
{
    public MigrationWarningDialogViewModel() { }

    [ObservableProperty]
    public partial string WarningBody { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string WarningHeader { get; set; } = string.Empty;
}
