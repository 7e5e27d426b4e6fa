/*
 * Share entry for one identity: the identity, display text and current-user flag are fixed, while
 * permissions stay observable and can change later.
 */
using System;
using EvriLix.Shared.Data;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public sealed partial class ShareUserViewModel : ObservableObject
{
    public ShareUserViewModel(Guid identityId, string identityDisplay, Permissions permissions, bool isCurrentUser)
    {
        IdentityId       = identityId;
        IdentityDisplay  = identityDisplay;
        // Assigning the backing field directly sets the starting value without raising a change
        // notification.
        _permissions     = permissions;
        IsCurrentUser    = isCurrentUser;
    }

    public Guid         IdentityId      { get; }
    public string       IdentityDisplay { get; }
    public bool         IsCurrentUser   { get; }
    [ObservableProperty] private Permissions _permissions;
}
