/*
 * Describes one action entry in the manage-access panel. The action type fixes the icon resource
 * key, the supplied command carries out the action, and the title, description, visibility and
 * badge text are bindable.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.UI.Sharing.Models;
using R3;

namespace EvriLix.UI.Sharing.ViewModels;

public partial class ManageAccessActionItemViewModel : ObservableObject
{
    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private bool _isVisible = true;

    public ManageAccessActionItemViewModel(
        ManageAccessActionType actionType,
        IRelayCommand command)
    {
        ActionType = actionType;

        // A null command throws here, so no item exists without something to run.
        ArgumentNullException.ThrowIfNull(command);

        Command = command;

        // Any action type not listed throws, so a new enum value needs an icon key added here.
        IconResourceKey = actionType switch
        {
            ManageAccessActionType.AddPeople => "UserAddNewIconSource",
            ManageAccessActionType.CopyLink => "LinkIconSource",
            ManageAccessActionType.RequestFiles => "RequestFileIconSource",
            _ => throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null)
        };
    }

    public ManageAccessActionType ActionType { get; }

    public string IconResourceKey { get; }

    /// <summary>
    /// As a required init property, callers must set the badge in the object initializer, or the
    /// code does not compile.
    /// </summary>
    public required BindableReactiveProperty<string> BadgeText { get; init; }

    public IRelayCommand Command { get; }
}
