/*
 * Backs a dialog that gathers email addresses and sends sharing invitations for one item path with
 * a chosen role. AddEmail trims and checks the typed address, asks the invitations service about
 * it, and adds an entry marked Valid or Invalid to PendingInvites; each entry gets RemoveEntry as
 * its removal callback. Any change to PendingInvites, and the end of each command, runs
 * UpdateInviteState, which refreshes AnyUserAdded, AnyUserInvalid and whether InviteCommand can
 * run. Invite sends only Valid entries through the data access layer and then calls the go-back
 * delegate with true.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Converters;

namespace EvriLix.UI;

public partial class AddPeopleViewModel : ObservableObject
{
    /// <summary>
    /// Passed unchanged to InviteUsers; its extracted item name also fills the header.
    /// </summary>
    private readonly string _itemPath;
    private readonly ISharingDataAccess _sharingDataAccess;
    private readonly ISharingInvitationsService _sharingInvitationsService;
    /// <summary>
    /// Called with (false, false) by NavigateBack and with (true, false) only after InviteUsers
    /// completes.
    /// </summary>
    private readonly ShareModalGoBackAction _navigateBack;

    public RoleOptionViewModel[] RoleOptions { get; }
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>
    /// ResolveBrush indexes into this array, so it must hold at least one brush before any address
    /// is added.
    /// </summary>
    public Brush[] AvatarBrushes { get; set; } = [];

    [ObservableProperty]
    private string _header;

    [ObservableProperty]
    private bool _isInviting;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddEmailCommand))]
    private string _emailInput = string.Empty;

    [ObservableProperty]
    private bool _isAddingEmail;

    [ObservableProperty]
    private RoleOptionViewModel _selectedRole;

    [ObservableProperty]
    private string _emailAddingErrorMessage = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string _errorMessage = string.Empty;

    public ObservableCollection<InvitationEntryViewModel> PendingInvites { get; } = [];

    public AddPeopleViewModel(
        string itemPath,
        ShareModalGoBackAction navigateBack,
        ISharingDataAccess sharingDataAccess,
        ISharingInvitationsService sharingInvitationsService)
    {
        _itemPath = itemPath;
        _sharingDataAccess = sharingDataAccess;
        _sharingInvitationsService = sharingInvitationsService;
        _navigateBack = navigateBack;

        RoleOptions = [
            ManageAccessViewModel.BuildRoleOption(ShareAccess.Editor),
            ManageAccessViewModel.BuildRoleOption(ShareAccess.Viewer)
        ];

        // The first option is Editor, so Editor is the default role.
        SelectedRole = RoleOptions.FirstOrDefault();
        // Subscribing here means removals made through any path, not just RemoveEntry, refresh the
        // derived flags.
        PendingInvites.CollectionChanged += PendingInvitesOnCollectionChanged;

        Header = string.Format(Translations.ShareAccessHeaderFormat, ManageAccessViewModel.ExtractItemName(itemPath));
    }

    public bool AnyUserAdded => PendingInvites.Count > 0;
    public bool AnyUserInvalid => PendingInvites.Any(i => i.State == InvitationEntryState.Invalid);

    [RelayCommand]
    private async Task AddEmail(CancellationToken ct)
    {
        IsAddingEmail = true;

        try
        {
            string trimmed = EmailInput.Trim();

            if (string.IsNullOrEmpty(trimmed))
            {
                EmailAddingErrorMessage = Translations.RequiredFieldError;
                return;
            }

            if (PendingInvites.Any(e => e.Email.Equals(trimmed, StringComparison.OrdinalIgnoreCase)))
            {
                EmailAddingErrorMessage = Translations.EmailAlreadyEnteredError;
                return;
            }

            // Empty, duplicate and syntax checks all come before the service call, so they return
            // without a remote request.
            if (!ValidateEmail(trimmed))
            {
                EmailAddingErrorMessage = Translations.EmailInvalidError;
                return;
            }

            // An address the service rejects is still listed, marked Invalid, but Invite skips it.
            InvitationEntryState invitationState = await IsEvriLixEmail(trimmed, ct) ? InvitationEntryState.Valid : InvitationEntryState.Invalid;
            PendingInvites.Add(new InvitationEntryViewModel(trimmed, ResolveBrush(trimmed), invitationState, RemoveEntry));
            EmailInput = string.Empty;
            EmailAddingErrorMessage = string.Empty;
            UpdateInviteState();
        }
        catch
        {
            // Any exception from the service, cancellation included, ends here; the typed input is
            // kept so the user can retry.
            EmailAddingErrorMessage = Translations.CannotValidateEmailError;
        }
        finally
        {
            IsAddingEmail = false;
        }
    }

    [RelayCommand]
    private void RemoveEntry(InvitationEntryViewModel entry)
    {
        // Makes a repeated removal of the same entry a no-op.
        if (!PendingInvites.Contains(entry))
            return;

        PendingInvites.Remove(entry);
        UpdateInviteState();
    }

    [RelayCommand]
    private void NavigateBack() => _navigateBack(false, false);

    [RelayCommand]
    private async Task Invite()
    {
        try
        {
            IsInviting = true;
            // Falls back to Editor if no role is selected.
            ShareAccess role = SelectedRole?.Access ?? ShareAccess.Editor;
            List<InvitationEntryViewModel> validEntries = PendingInvites.Where(e => e.State == InvitationEntryState.Valid).ToList();

            // With no Valid entries nothing is sent; the finally block still clears IsInviting.
            if (validEntries.Count == 0)
                return;

            string[] emails = validEntries.Select(e => e.Email).ToArray();

            UpdateInviteState();

            await _sharingDataAccess.InviteUsers(_itemPath, role, emails);

            _navigateBack(true, false);
        }
        catch
        {
            // On failure the dialog stays open and HasError becomes true through ErrorMessage.
            ErrorMessage = Translations.AddPeopleInviteErrorTitle;
        }
        finally
        {
            IsInviting = false;
            UpdateInviteState();
        }
    }

    private void PendingInvitesOnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => UpdateInviteState();

    private void UpdateInviteState()
    {
        OnPropertyChanged(nameof(AnyUserAdded));
        OnPropertyChanged(nameof(AnyUserInvalid));
        InviteCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// A syntax check only through MailAddress.TryCreate; no network lookup happens here.
    /// </summary>
    private static bool ValidateEmail(string email) => System.Net.Mail.MailAddress.TryCreate(email, out _);

    private async Task<bool> IsEvriLixEmail(string trimmed, CancellationToken ct)
    {
        return await _sharingInvitationsService.IsEmailValid(trimmed, ct);
    }

    private Brush ResolveBrush(string email)
    {
        // AddEmail never reaches this branch, since it rejects empty trimmed input earlier.
        if (string.IsNullOrWhiteSpace(email))
            return AvatarBrushes[0];

        // The index comes from the address and the brush count, then selects the avatar colour.
        int colorIndex = AvatarBrushConverter.ComputeColorIndex(email, AvatarBrushes.Length);

        return AvatarBrushes[colorIndex];
    }

    [RelayCommand]
    private Task OpenSecureLink()
    {
        return Task.CompletedTask;
    }
}
