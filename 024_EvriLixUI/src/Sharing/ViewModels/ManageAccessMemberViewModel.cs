/*
 * Wraps one person who has access to a shared item and exposes their name, initials, role and
 * flags for binding. Instances come from Create, which fills the properties from a ShareUser.
 * Changing Role afterwards sends the new access level for the stored path and user to the sharing
 * data access, and puts the previous role back if that call throws.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;

namespace EvriLix.UI.Sharing.ViewModels;

public partial class ManageAccessMemberViewModel : ObservableObject
{
    private readonly ISharingDataAccess _sharingDataAccess;
    private readonly ShareUser? _user;
    private readonly string _path;

    [ObservableProperty]
    private RoleOptionViewModel _role;

    [ObservableProperty]
    private string _displayName = string.Empty;

    [ObservableProperty]
    private string _initials = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isReadOnly = true;

    [ObservableProperty]
    private bool _waitingForAccept;

    private ManageAccessMemberViewModel(ISharingDataAccess sharingDataAccess, ShareUser? user, string path)
    {
        _sharingDataAccess = sharingDataAccess;
        _user = user;
        _path = path;
    }

    public static ManageAccessMemberViewModel Create(string path, RoleOptionViewModel role, ShareUser? user, ISharingDataAccess sharingDataAccess)
    {
        return new ManageAccessMemberViewModel(sharingDataAccess, user, path)
        {
            IsReadOnly = !user.CanChangePermissions,
            WaitingForAccept = !user.HasAccepted,
            DisplayName = user.DisplayName,
            Role = role,
            Initials = BuildInitials(user.DisplayName),
        };
    }

    /// <summary>
    /// Initials come from the first letters of the first two tokens, split on space, dot, dash,
    /// underscore or at-sign, so "jane.doe@mail" gives "JD". A single token gives its first two
    /// letters, so "alice" gives "AL" and "a" gives "A".
    /// </summary>
    public static string BuildInitials(string source)
    {
        if (string.IsNullOrWhiteSpace(source))
        {
            return string.Empty;
        }

        char[] separators = [' ', '.', '-', '_', '@'];
        string[] tokens = source.Split(separators, StringSplitOptions.RemoveEmptyEntries);

        if (tokens.Length >= 2)
        {
            return $"{tokens[0][0]}{tokens[1][0]}".ToUpperInvariant();
        }
        else if (tokens.Length == 1)
        {
            return tokens[0].Length < 2 ? tokens[0].ToUpperInvariant() : tokens[0][..2].ToUpperInvariant();
        }

        // Reached only when every character is a separator, such as "...", which then yields its
        // first two characters.
        source = source.Trim();
        return source.Length >= 2 ? source[..2].ToUpperInvariant() : source.ToUpperInvariant();
    }

    async partial void OnRoleChanged(RoleOptionViewModel? oldValue, RoleOptionViewModel newValue)
    {
        try
        {
            // The Role set in Create arrives here with a null old value, so building a member
            // never sends an update. Picking the same access level again is skipped as well.
            if (oldValue?.Access == newValue.Access || oldValue == null || _user == null)
            {
                return;
            }

            IsLoading = true;
            await _sharingDataAccess.UpdateRole(_path, _user, newValue.Access, CancellationToken.None);
        }
        catch (Exception)
        {
            // The server kept the previous role, so the selection is put back without sending it again.
            _role = oldValue!;
            OnPropertyChanged(nameof(Role));
        }
        finally
        {
            IsLoading = false;
        }
    }
}
