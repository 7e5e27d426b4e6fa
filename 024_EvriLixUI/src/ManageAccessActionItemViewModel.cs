/*
 * Describes one action row in the manage-access panel: observable title, description and
 * visibility, a badge text property that callers must set in an initializer, and an injected
 * command. The constructor picks the icon resource key from the action type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using R3;

namespace EvriLix.UI;

public partial class ManageAccessActionItemViewModel : ObservableObject
{
    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private bool _isVisible = true;

    public ManageAccessActionType ActionType { get; }

    public string IconResourceKey { get; }

    public required BindableReactiveProperty<string> BadgeText { get; init; }

    public IRelayCommand Command { get; }

    public ManageAccessActionItemViewModel(ManageAccessActionType actionType, IRelayCommand command)
    {
        ActionType = actionType;
        // A null command throws here and aborts construction, even though ActionType was already
        // assigned.
        ArgumentNullException.ThrowIfNull(command);
        Command = command;
        // For example, CopyLink maps to "LinkIconSource". Any value other than the three listed
        // throws ArgumentOutOfRangeException.
        IconResourceKey = actionType switch
        {
            ManageAccessActionType.AddPeople => "UserAddNewIconSource",
            ManageAccessActionType.CopyLink => "LinkIconSource",
            ManageAccessActionType.RequestFiles => "RequestFileIconSource",
            _ => throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null),
        };
    }
}
