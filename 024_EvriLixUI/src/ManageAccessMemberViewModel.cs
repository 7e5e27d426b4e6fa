/*
 * Holds one person's row in the access list: their name, initials, role, pending-invite flag and
 * whether the role can be changed. Create fills everything from a ShareUser. Any later Role change
 * is sent to the sharing data access for this row's path and user, with IsLoading raised while the
 * call runs.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public partial class ManageAccessMemberViewModel : ObservableObject
{
    [ObservableProperty]
    private RoleOptionViewModel _role;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _waitingForAccept;

    private readonly ISharingDataAccess _sharingDataAccess;
    private readonly ShareUser _user;
    private readonly string _path;

    [ObservableProperty]
    private string _displayName = string.Empty;

    [ObservableProperty]
    private string _initials = string.Empty;

    [ObservableProperty]
    private bool _isReadOnly = true;

    private ManageAccessMemberViewModel(ISharingDataAccess sharingDataAccess, ShareUser user, string path)
    {
        _sharingDataAccess = sharingDataAccess;
        _user = user;
        _path = path;
    }

    public static ManageAccessMemberViewModel Create(
        string path,
        RoleOptionViewModel role,
        ShareUser user,
        ISharingDataAccess sharingDataAccess)
    {
        ManageAccessMemberViewModel instance = new ManageAccessMemberViewModel(sharingDataAccess, user, path)
        {
            IsReadOnly = !user.CanChangePermissions,
            WaitingForAccept = !user.HasAccepted,
            DisplayName = user.DisplayName,
            Role = role,
            Initials = BuildInitials(user.DisplayName),
        };

        return instance;
    }

    public static string BuildInitials(string source)
    {
        if (string.IsNullOrWhiteSpace(source))
        {
            return string.Empty;
        }

        char[] separators = [' ', '.', '-', '_', '@'];
        string[] parts = source.Split(separators, StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length >= 2)
        {
            return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
        }

        if (parts.Length == 1)
        {
            return parts[0].Length < 2
                ? parts[0].ToUpperInvariant()
                : parts[0][..2].ToUpperInvariant();
        }

        string trimmed = source.Trim();
        return trimmed.Length >= 2
            ? trimmed[..2].ToUpperInvariant()
            : trimmed.ToUpperInvariant();
    }

    async partial void OnRoleChanged(RoleOptionViewModel? oldValue, RoleOptionViewModel newValue)
    {
        try
        {
            // Only real changes are sent. The Role set inside Create has a null old value, so
            // building a row never calls UpdateRole.
            if (oldValue?.Access == newValue.Access || oldValue == null || _user == null)
            {
                return;
            }

            IsLoading = true;
            await _sharingDataAccess.UpdateRole(_path, _user, newValue.Access);
        }
        catch (Exception)
        {
            // On failure the backing field is reset directly, which skips this handler so the old
            // role is not sent back to the server. The change notification raised next moves the
            // bound selection back to the old role.
            _role = oldValue!;
            OnPropertyChanged(nameof(Role));
        }
        finally
        {
            IsLoading = false;
        }
    }
}
