/*
 * View model for sharing an item with more people. AddEmail trims the typed address, rejects it if
 * it is empty, a duplicate or badly formed, then asks the invitations service about it and adds an
 * entry marked Valid or Invalid with an avatar brush. Invite sends only the Valid addresses, with
 * the selected role, through the sharing data access and then calls the go-back delegate with
 * true. Any change to PendingInvites runs UpdateInviteState, which refreshes AnyUserAdded,
 * AnyUserInvalid and whether InviteCommand can run.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using EvriLix.UI.Core.Converters;
using EvriLix.UI.Sharing.Models;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Sharing;

namespace EvriLix.UI.Sharing.ViewModels;

public partial class AddPeopleViewModel : ObservableObject
{
    private readonly string _itemPath;
    private readonly ISharingDataAccess _sharingDataAccess;
    private readonly ISharingInvitationsService _sharingInvitationsService;
    private readonly ShareModalGoBackAction _navigateBack;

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

        RoleOptions =
        [
            ManageAccessViewModel.BuildRoleOption(ShareAccess.Admin),
            ManageAccessViewModel.BuildRoleOption(ShareAccess.Editor),
        ];

        SelectedRole = RoleOptions.FirstOrDefault();
        // This keeps the derived flags current on every change, including removals made through
        // each entry's RemoveEntry callback.
        PendingInvites.CollectionChanged += PendingInvitesOnCollectionChanged;
        Header = string.Format(Translations.ShareAccessHeaderFormat, ManageAccessViewModel.ExtractItemName(itemPath));
    }

    public RoleOptionViewModel[] RoleOptions { get; }

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    public bool AnyUserAdded => PendingInvites.Count > 0;

    /// <summary>
    /// Invalid entries stay in the list for the user to see, but Invite skips them.
    /// </summary>
    public bool AnyUserInvalid => PendingInvites.Any(i => i.State == InvitationEntryState.Invalid);

    /// <summary>
    /// ResolveBrush indexes into this array, so it must hold at least one brush before an email is
    /// added.
    /// </summary>
    public Brush[] AvatarBrushes { get; set; } = [];

    public ObservableCollection<InvitationEntryViewModel> PendingInvites { get; } = [];

    [ObservableProperty] private string _header;

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(AddEmailCommand))]
    private string _emailInput = string.Empty;

    [ObservableProperty] private string _emailAddingErrorMessage = string.Empty;

    [ObservableProperty] private bool _isInviting;

    [ObservableProperty] private bool _isAddingEmail;

    [ObservableProperty] private RoleOptionViewModel? _selectedRole;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasError))]
    private string _errorMessage = string.Empty;

    [RelayCommand]
    private async Task AddEmail(CancellationToken ct)
    {
        IsAddingEmail = true;
        try
        {
            // The checks run in order: empty, duplicate, format, then the remote check. The first
            // failure sets a message and returns without adding anything, and finally still clears
            // IsAddingEmail.
            var trimmed = EmailInput.Trim();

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

            if (!ValidateEmail(trimmed))
            {
                EmailAddingErrorMessage = Translations.EmailInvalidError;
                return;
            }

            // An address the service rejects is still added, but marked Invalid.
            var isValid = await IsEvriLixEmail(trimmed, ct)
                ? InvitationEntryState.Valid
                : InvitationEntryState.Invalid;

            PendingInvites.Add(new InvitationEntryViewModel(
                trimmed,
                ResolveBrush(trimmed),
                isValid,
                RemoveEntry));
            // The input and its error are cleared only after an entry is actually added.
            EmailInput = string.Empty;
            EmailAddingErrorMessage = string.Empty;

            UpdateInviteState();
        }
        catch
        {
            // Any exception from the service call, including from the remote check itself, lands
            // here and leaves the input unchanged.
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
        // The Contains check makes a repeated removal of the same entry do nothing.
        if (PendingInvites.Contains(entry))
        {
            PendingInvites.Remove(entry);
            UpdateInviteState();
        }
    }

    [RelayCommand]
    private void NavigateBack()
    {
        // False tells the caller that nothing was invited.
        _navigateBack(false);
    }

    [RelayCommand]
    private async Task Invite()
    {
        IsInviting = true;
        try
        {
            // If no role is selected, Admin is used.
            var role = SelectedRole?.Access ?? ShareAccess.Admin;
            var validInvites = PendingInvites.Where(e => e.State == InvitationEntryState.Valid).ToList();
            // When there are no Valid entries, this returns without calling the data access, and
            // finally still resets IsInviting.
            if (validInvites.Count == 0)
                return;

            var emails = validInvites.Select(e => e.Email).ToArray();
            UpdateInviteState();

            await _sharingDataAccess.InviteUsers(_itemPath, role, emails);

            // This is reached only if InviteUsers completes without throwing.
            _navigateBack(true);
        }
        catch
        {
            // The pending entries are kept, so the user can retry.
            ErrorMessage = Translations.AddPeopleInviteErrorTitle;
        }
        finally
        {
            IsInviting = false;
            // This runs again after IsInviting drops, so InviteCommand re-checks whether it can
            // execute.
            UpdateInviteState();
        }
    }

    private void PendingInvitesOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateInviteState();
    }

    private void UpdateInviteState()
    {
        OnPropertyChanged(nameof(AnyUserAdded));
        OnPropertyChanged(nameof(AnyUserInvalid));
        InviteCommand.NotifyCanExecuteChanged();
    }

    private static bool ValidateEmail(string email)
    {
        // This checks format only, using System.Net.Mail parsing. Whether the address is accepted
        // is decided later by the invitations service.
        return MailAddress.TryCreate(email, out _);
    }

    private async Task<bool> IsEvriLixEmail(string trimmed, CancellationToken ct)
    {
        return await _sharingInvitationsService.IsEmailValid(trimmed, ct);
    }

    private Brush ResolveBrush(string email)
    {
        // AddEmail never passes an empty address, because it rejects trimmed empty input first.
        if (string.IsNullOrWhiteSpace(email))
            return AvatarBrushes[0];

        // The brush index is computed from the email and the number of available brushes.
        var index = AvatarBrushConverter.ComputeColorIndex(email, AvatarBrushes.Length);
        return AvatarBrushes[index];
    }

    [RelayCommand]
    private Task OpenSecureLink() => Task.CompletedTask;
}
