/*
 * Backs a view that shows, creates, copies and revokes a share link for one file path. When built
 * with existing link data, the link, security code and expiry are filled in at once. Without it,
 * the expiry defaults to fourteen days ahead, and GenerateLink must create the link through the
 * sharing data access. GenerateLink and DeleteLink keep _linkshareData, ShareableLink and
 * HasShareableLink in step. A shown link blocks further creation until DeleteLink clears it, and
 * the copy commands do nothing when there is nothing to copy.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using EvriLix.Shared;

namespace EvriLix.UI.Sharing.ViewModels;

public partial class CopyLinkViewModel : ObservableObject
{
#pragma warning disable CS8618
    [ObservableProperty]
    private string _header = Translations.CopyLinkActionTitle;

    [ObservableProperty]
    private string _shareableLink = string.Empty;

    [ObservableProperty]
    private string _securityCodeStatusText = string.Empty;

    [ObservableProperty]
    private bool _isBackNavigationAvailable;

    [ObservableProperty]
    private bool _hasShareableLink;

    [ObservableProperty]
    private bool _isGeneratingLink;

    [ObservableProperty]
    private bool _isSecurityCodeEnabled = true;

    [ObservableProperty]
    private string _securityCode = string.Empty;

    [ObservableProperty]
    private bool _isExpirationPickerOpen;

    [ObservableProperty]
    private DateTime _selectedExpirationDate;

#pragma warning restore CS8618

    private readonly ShareModalGoBackAction? _navigateBack;
    private LinkshareData? _linkshareData;
    private readonly ISharingDataAccess _sharingDataAccess;
    private readonly string _path;

    /// <summary>
    /// Opens the view with no existing link and no back callback, so the back button is hidden and
    /// a link must be generated.
    /// </summary>
    public CopyLinkViewModel(
        string path,
        ISharingDataAccess sharingDataAccess
    ) : this(path, null, null, sharingDataAccess)
    {
    }

    public CopyLinkViewModel(
        string path,
        LinkshareData? data,
        ShareModalGoBackAction? navigateBack,
        ISharingDataAccess sharingDataAccess)
    {
        _path = path;
        _linkshareData = data;
        if (_linkshareData is not null)
        {
            SecurityCode = _linkshareData.SecureCode;
            // The "D" format gives the hyphenated 32-digit form of the id, which is combined with
            // the secret into the URL.
            ShareableLink = ApiHostHelper.GetLinkshareUrl(_linkshareData.LinkshareId.ToString("D"), _linkshareData.LinkSecret);
            HasShareableLink = true;
            // The stored offset is converted to local time so the picker shows the date as the
            // user sees it.
            SelectedExpirationDate = _linkshareData.ExpirationDate.LocalDateTime;
        }
        else
        {
            // Date drops the time of day, so opening the view at 15:30 on the 1st gives an expiry
            // of midnight local time on the 15th.
            SelectedExpirationDate = DateTime.Now.AddDays(14).Date;
        }

        _navigateBack = navigateBack;
        _sharingDataAccess = sharingDataAccess;
        IsBackNavigationAvailable = navigateBack is not null;
        // This overwrites the field's default title and uses only the file name, so
        // "C:\docs\a.txt" shows as "a.txt".
        Header = string.Format(Translations.CopyLinkActionHeaderFormat, Path.GetFileName(path));
    }

    [RelayCommand]
    private void CopyLink()
    {
        if (string.IsNullOrWhiteSpace(ShareableLink))
        {
            return;
        }

        Clipboard.SetText(ShareableLink);
    }

    [RelayCommand]
    private void CopySecurityCode()
    {
        // A held code is not copied while the security code is switched off.
        if (!IsSecurityCodeEnabled || string.IsNullOrWhiteSpace(SecurityCode))
        {
            return;
        }

        Clipboard.SetText(SecurityCode);
    }

    [RelayCommand]
    private async Task GenerateLink(CancellationToken ct)
    {
        // This blocks repeated clicks during a request and a second link while one is shown, so
        // DeleteLink must run first.
        if (IsGeneratingLink || HasShareableLink)
        {
            return;
        }

        try
        {
            IsGeneratingLink = true;
            // A DateTimeOffset built from a local or unspecified DateTime takes the machine's
            // current local offset.
            var linkshare = await _sharingDataAccess.CreateLinkshare(_path, new DateTimeOffset(SelectedExpirationDate), ct);
            _linkshareData = linkshare;
            SecurityCode = linkshare.SecureCode;
            ShareableLink = ApiHostHelper.GetLinkshareUrl(linkshare.LinkshareId.ToString("D"), linkshare.LinkSecret);
            HasShareableLink = true;
        }
        finally
        {
            // The busy flag is reset even when creation throws or is cancelled; the exception
            // still reaches the command and the link fields stay unchanged.
            IsGeneratingLink = false;
        }
    }

    [RelayCommand]
    private async Task DeleteLink(CancellationToken ct)
    {
        // The share is revoked on the server before the displayed link and flag are cleared, so
        // a failed revoke leaves it shown; the security code stays as it was.
        if (_linkshareData is not null)
        {
            await _sharingDataAccess.RevokeLinkshare(_linkshareData.LinkshareId, ct);
            _linkshareData = null;
        }

        ShareableLink = string.Empty;
        HasShareableLink = false;
    }

    [RelayCommand]
    private void NavigateBack()
    {
        // When no callback was given this does nothing, which matches the hidden back button.
        _navigateBack?.Invoke(false, false);
    }

    [RelayCommand]
    private void ToggleExpirationPicker()
    {
        IsExpirationPickerOpen = !IsExpirationPickerOpen;
    }

    [RelayCommand]
    private void CloseExpirationPicker()
    {
        IsExpirationPickerOpen = false;
    }

    partial void OnIsSecurityCodeEnabledChanged(bool value)
    {
        if (!value)
        {
            // Only switching off clears the status text; switching back on leaves it empty until
            // something else sets it.
            SecurityCodeStatusText = string.Empty;
        }
    }
}
