/*
 * Holds one invitee email in a list, with its avatar brush, its initials and an observable state.
 * Initials come from ManageAccessMemberViewModel's rule, and Remove passes this instance to the
 * owner's callback, which does the actual removal.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.UI.Sharing.Models;

namespace EvriLix.UI.Sharing.ViewModels;

public partial class InvitationEntryViewModel : ObservableObject
{
    private readonly Action<InvitationEntryViewModel> _removeAction;

    public InvitationEntryViewModel(
        string email,
        Brush avatarBrush,
        InvitationEntryState state,
        Action<InvitationEntryViewModel> removeAction)
    {
        Email = email;
        _removeAction = removeAction;
        AvatarBrush = avatarBrush;
        // Backing fields are set directly, so no change notifications are raised while the object
        // is being built.
        _initials = BuildInitials(email);
        _state = state;
    }

    public string Email { get; }

    [ObservableProperty]
    private InvitationEntryState _state;

    [ObservableProperty]
    private string _initials;

    public Brush AvatarBrush { get; }

    [RelayCommand]
    private void Remove()
    {
        _removeAction.Invoke(this);
    }

    private static SolidColorBrush CreateBrush(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        // Freezing makes the brush read-only, which lets it be shared across threads.
        brush.Freeze();

        return brush;
    }

    private static string BuildInitials(string email)
    {
        return ManageAccessMemberViewModel.BuildInitials(email);
    }
}
