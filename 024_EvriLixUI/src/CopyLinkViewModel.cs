/*
 * Drives a dialog that shows or creates a share link for one path through ISharingDataAccess, and
 * can revoke it. GenerateLink and DeleteLink keep _shareLinkData, ShareableLink and
 * HasShareableLink in step. While HasShareableLink is true, no new link can be generated until
 * DeleteLink clears it. The copy commands write to the clipboard only when there is a value, and
 * back navigation calls the optional callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class CopyLinkViewModel : ObservableObject
{
    private readonly ShareModalGoBackAction? _navigateBack;
    private ShareLinkData? _shareLinkData;
    private readonly ISharingDataAccess _sharingDataAccess;
    private readonly string _path;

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

    /// <summary>
    /// Turning the code off clears the status text. Turning it back on leaves the status text as it
    /// is.
    /// </summary>
    partial void OnIsSecurityCodeEnabledChanged(bool value)
    {
        if (!value)
        {
            SecurityCodeStatusText = string.Empty;
        }
    }

    [ObservableProperty]
    private string _securityCode = string.Empty;

    [ObservableProperty]
    private bool _isExpirationPickerOpen;

    [ObservableProperty]
    private DateTime _selectedExpirationDate;

    public CopyLinkViewModel(string path, ISharingDataAccess sharingDataAccess)
        : this(path, null, null, sharingDataAccess)
    {
    }

    /// <summary>
    /// When existing link data is given, its code, share link and expiry fill the fields;
    /// otherwise expiry defaults to midnight fourteen days from today.
    /// </summary>
    public CopyLinkViewModel(string path, ShareLinkData? data, ShareModalGoBackAction? navigateBack, ISharingDataAccess sharingDataAccess)
    {
        _path = path;
        _shareLinkData = data;

        if (_shareLinkData is not null)
        {
            SecurityCode = _shareLinkData.SecureCode;
            // The link is built the same way as in GenerateLink, so a link passed in and a newly
            // created one give the same URL.
            ShareableLink = ApiHostHelper.GetShareLinkUrl(_shareLinkData.ShareLinkId.ToString("D"), _shareLinkData.LinkSecret);
            HasShareableLink = true;
            // Converted to local time for the picker. GenerateLink turns the value back into an
            // offset with the machine's local offset.
            SelectedExpirationDate = _shareLinkData.ExpirationDate.LocalDateTime;
        }
        else
        {
            SelectedExpirationDate = DateTime.Now.AddDays(14).Date;
        }

        _navigateBack = navigateBack;
        _sharingDataAccess = sharingDataAccess;

        // The back button is offered only when a callback was supplied.
        IsBackNavigationAvailable = navigateBack is not null;

        Header = string.Format(Translations.CopyLinkActionHeaderFormat, Path.GetFileName(path));
    }

    [RelayCommand]
    private async Task CopyLink()
    {
        if (string.IsNullOrWhiteSpace(ShareableLink))
        {
            return;
        }

        // The result of TrySetText is discarded, so a failed copy is silent. ConfigureAwait(true)
        // resumes on the captured context.
        _ = await ClipboardWriter.TrySetText(ShareableLink).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task CopySecurityCode()
    {
        // Nothing is copied while the code is switched off, even if SecurityCode still holds a
        // value.
        if (!IsSecurityCodeEnabled || string.IsNullOrWhiteSpace(SecurityCode))
        {
            return;
        }

        _ = await ClipboardWriter.TrySetText(SecurityCode).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task GenerateLink(CancellationToken ct)
    {
        // Returns early while a request is running or once a link exists. DeleteLink must reset
        // HasShareableLink before another link can be made.
        if (IsGeneratingLink || HasShareableLink)
        {
            return;
        }

        try
        {
            IsGeneratingLink = true;
            // If CreateShareLink throws or is cancelled, no field is updated. The exception leaves
            // the command after the finally block runs.
            ShareLinkData shareLinkData = await _sharingDataAccess.CreateShareLink(_path, new DateTimeOffset(SelectedExpirationDate), ct);
            _shareLinkData = shareLinkData;
            SecurityCode = shareLinkData.SecureCode;
            ShareableLink = ApiHostHelper.GetShareLinkUrl(shareLinkData.ShareLinkId.ToString("D"), shareLinkData.LinkSecret);
            HasShareableLink = true;
        }
        finally
        {
            // Resets the busy flag on success, failure and cancellation alike.
            IsGeneratingLink = false;
        }
    }

    [RelayCommand]
    private async Task DeleteLink(CancellationToken ct)
    {
        // The link is revoked on the server before the local fields are cleared, so a failed
        // revoke leaves it shown; the security code is kept.
        if (_shareLinkData is not null)
        {
            await _sharingDataAccess.RevokeShareLink(_shareLinkData.ShareLinkId, ct);
            _shareLinkData = null;
        }

        // Runs even when no link data is held, so the shown link is cleared without a server call.
        ShareableLink = string.Empty;
        HasShareableLink = false;
    }

    [RelayCommand]
    private void NavigateBack()
    {
        // Both flags are passed as false, so the caller neither shows a success label nor
        // refreshes.
        _navigateBack?.Invoke(showSuccessLabel: false, shouldRefresh: false);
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

}
