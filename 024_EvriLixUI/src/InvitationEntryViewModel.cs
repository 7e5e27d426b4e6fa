/*
 * Holds one invited email address in a list, with its avatar brush, its state and initials taken
 * from ManageAccessMemberViewModel.BuildInitials. Remove passes the entry itself to the callback
 * supplied by its creator, which decides what removal means.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EvriLix.UI;

public partial class InvitationEntryViewModel : ObservableObject
{
    private readonly Action<InvitationEntryViewModel> _removeAction;

    [ObservableProperty]
    private InvitationEntryState _state;

    [ObservableProperty]
    private string _initials;

    public InvitationEntryViewModel(string email, Brush avatarBrush, InvitationEntryState state, Action<InvitationEntryViewModel> removeAction)
    {
        Email = email;
        _removeAction = removeAction;
        AvatarBrush = avatarBrush;
        // Sets the backing fields directly, so no change notifications fire during construction.
        _initials = BuildInitials(email);
        _state = state;
    }

    public string Email { get; }

    public Brush AvatarBrush { get; }

    [RelayCommand]
    private void Remove()
    {
        _removeAction.Invoke(this);
    }

    private static SolidColorBrush CreateBrush(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        // Freezing makes the brush immutable. It can then be shared across threads and is not
        // tracked for changes.
        brush.Freeze();
        return brush;
    }

    private static string BuildInitials(string email)
    {
        return ManageAccessMemberViewModel.BuildInitials(email);
    }
}
