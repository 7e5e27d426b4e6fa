/*
 * Drives the manage-access dialog for one item: a single stream of sharing data, refreshed on
 * demand, feeds the owner, the other members, the share link and the link's expiry badge. The
 * dialog swaps CurrentPageViewModel between itself and child pages for adding people or copying
 * the link. Each child gets NavigateToOverview as its way back, which can show a success label and
 * push a refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using R3;
using TimeProvider = System.TimeProvider;
namespace EvriLix.UI;

public partial class ManageAccessViewModel : BaseViewModel
{
    /// <summary>
    /// Set to this during construction; the view shows whichever object it holds.
    /// </summary>
    private object _currentPageViewModel;
    /// <summary>
    /// This is the only trigger handed to the sharing-data source. It is pushed at the end of the
    /// constructor and from NavigateToOverview when a refresh is asked for.
    /// </summary>
    private Subject<Unit> _refreshSubject = new();
    private readonly string _itemPath;
    private readonly ISharingDataAccess _sharingDataAccess;

    public ObservableCollection<ManageAccessActionItemViewModel> Actions { get; } = [];

    public ManageAccessViewModel(
        string itemPath,
        ISharingDataAccess sharingDataAccess,
        Func<string, ShareModalGoBackAction, AddPeopleViewModel> addPeopleFactory,
        Func<string, ShareLinkData, ShareModalGoBackAction, CopyLinkViewModel> copyLinkFactory,
        ITimeProvidersSource timeProvidersSource)
    {
        _itemPath = itemPath;
        _sharingDataAccess = sharingDataAccess;
        var dispatcherTime = timeProvidersSource.Dispatcher;
        string itemName = ExtractItemName(itemPath);

        Header = string.Format(CultureInfo.CurrentCulture, Translations.ManageAccessHeaderFormat, itemName);
        SuccessLabelText = string.Format(CultureInfo.CurrentCulture, Translations.InvitesSentFormat, itemName);

        // ObserveOn routes every emission through the dispatcher time provider, so all the
        // properties derived below are updated there.
        Observable<ItemSharingData?> sharingDataObservable = sharingDataAccess
            .GetSharingDataObservable(itemPath, _refreshSubject.AsObservable())
            .ObserveOn(dispatcherTime);

        // Null data or a missing owner is filtered out, so Owner keeps its last value instead of
        // going back to null.
        Owner = sharingDataObservable.Where(data => data?.Owner != null)
            .Select(data => BuildMember(data!.Owner))
            .ToBindableReactiveProperty();

        SharedMembers = sharingDataObservable.Select(data => BuildSharedMembers(data?.UsersWithAccess))
            .ToBindableReactiveProperty(Array.Empty<ManageAccessMemberViewModel>());

        // Counts only users other than the current one, matching what BuildSharedMembers lists;
        // null data gives false.
        HasSharedMembers = sharingDataObservable.Select(data => data != null &&
                data.UsersWithAccess.Any(u => !u.IsMe))
            .ToBindableReactiveProperty();

        // A link is built only when both the link info and its link user are present; otherwise
        // the property becomes null.
        ShareLink = sharingDataObservable.Select(data => data?.ShareLinkUser is null || data.ShareLink is null
                ? null
                : BuildShareLink(data.ShareLink, data.ShareLinkUser))
            .ToBindableReactiveProperty();

        // Opening a child page replaces CurrentPageViewModel and hands NavigateToOverview over as
        // the way back.
        AddPeopleCommand = new RelayCommand(() =>
                CurrentPageViewModel = addPeopleFactory(
                    itemPath,
                    NavigateToOverview));

        CopyLinkCommand = new RelayCommand(() =>
            CurrentPageViewModel = copyLinkFactory(
                itemPath,
                ShareLink.Value!,
                NavigateToOverview));

        CurrentPageViewModel = this;

        // This action's badge property is created empty and nothing here sets it, so it shows no
        // badge.
        ManageAccessActionItemViewModel addPeopleAction =
            new(ManageAccessActionType.AddPeople, AddPeopleCommand)
            {
                Title = Translations.AddPeopleActionTitle,
                Description = Translations.AddPeopleActionSubtitle,
                BadgeText = new BindableReactiveProperty<string?>(),
            };

        // The badge is recomputed from the expiration date on each emission, so it does not count
        // down between refreshes.
        ManageAccessActionItemViewModel copyLinkAction =
            new ManageAccessActionItemViewModel(ManageAccessActionType.CopyLink, CopyLinkCommand)
            {
                Title = Translations.CopyLinkActionTitle,
                Description = Translations.CopyLinkActionSubtitle,
                BadgeText = sharingDataObservable.Select(data => GetBadgeText(
                            data is null
                                ? null
                                : data.ShareLink?.ExpirationDate))
                    .ToBindableReactiveProperty(),
            };

        Actions.Add(addPeopleAction);
        Actions.Add(copyLinkAction);

        // Owner is never offered as a choice. Because RoleOptionViewModel is a record, a member's
        // freshly built Viewer or Editor option compares equal to the matching entry here.
        RoleOptions =
        [
            BuildRoleOption(ShareAccess.Viewer),
            BuildRoleOption(ShareAccess.Editor),
            BuildRoleOption(ShareAccess.NoAccess),
        ];

        // Pushed last, after every property above has subscribed to the stream.
        _refreshSubject.OnNext(Unit.Default);
    }

    public RoleOptionViewModel[] RoleOptions { get; }

    public BindableReactiveProperty<ManageAccessMemberViewModel?> Owner { get; }

    public BindableReactiveProperty<IReadOnlyList<ManageAccessMemberViewModel>> SharedMembers { get; }

    public BindableReactiveProperty<bool> HasSharedMembers { get; }

    public BindableReactiveProperty<ShareLinkData?> ShareLink { get; }

    public object? CurrentPageViewModel
    {
        get => _currentPageViewModel;
        private set => SetProperty(ref _currentPageViewModel, value);
    }

    private IRelayCommand AddPeopleCommand { get; }

    private IRelayCommand CopyLinkCommand { get; }

    [ObservableProperty]
    private bool _showSuccessLabel;

    [ObservableProperty]
    private string _successLabelText = string.Empty;

    [ObservableProperty]
    private string _header;

    [RelayCommand]
    public void SuccessLabelClose()
    {
        ShowSuccessLabel = false;
    }

    /// <summary>
    /// showSuccessLabel is always assigned, so returning without success also hides a label left
    /// over from an earlier visit.
    /// </summary>
    private void NavigateToOverview(bool showSuccessLabel, bool shouldRefresh)
    {
        ShowSuccessLabel = showSuccessLabel;
        CurrentPageViewModel = this;

        if (shouldRefresh)
        {
            _refreshSubject.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Uses strict thresholds and rounds to the nearest unit. For example, 2 days 3 hours is 2.125
    /// days, which gives "2 days", while exactly 1.5 days falls through to "1 day". Twenty hours
    /// gives "20 hours", and anything up to 1.5 minutes gives "1 minute". Math.Round rounds halves
    /// to even, so 2.5 days shows "2 days".
    /// </summary>
    private string? GetBadgeText(DateTimeOffset? dateTimeOffset)
    {
        if (dateTimeOffset == null)
        {
            return null;
        }

        TimeSpan timeLeft = dateTimeOffset.Value - DateTimeOffset.UtcNow;

        if (timeLeft < TimeSpan.Zero)
        {
            return Translations.ShareLinkExpired;
        }

        string formatTime;

        if (timeLeft > TimeSpan.FromDays(1.5))
        {
            formatTime = $"{Math.Round(timeLeft.TotalDays)} days";
        }
        else if (timeLeft > TimeSpan.FromDays(1))
        {
            formatTime = "1 day";
        }
        else if (timeLeft > TimeSpan.FromHours(1.5))
        {
            formatTime = $"{Math.Round(timeLeft.TotalHours)} hours";
        }
        else if (timeLeft > TimeSpan.FromHours(1))
        {
            formatTime = "1 hour";
        }
        else if (timeLeft > TimeSpan.FromMinutes(1.5))
        {
            formatTime = $"{Math.Round(timeLeft.TotalMinutes)} minutes";
        }
        else
        {
            formatTime = "1 minute";
        }

        return string.Format(Translations.ShareLinkExpiresInFormat, formatTime);
    }

    public static string ExtractItemName(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return string.Empty;
        }

        // Trailing separators are cut first because Path.GetFileName returns an empty string for a
        // path ending in one. So "C:\Docs\Report\" gives "Report", and a path made only of
        // separators gives an empty name.
        string trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return string.IsNullOrWhiteSpace(trimmed)
            ? string.Empty
            : Path.GetFileName(trimmed);
    }

    /// <summary>
    /// Each member row gets its own role option built from its current access, plus the item path
    /// and data access it needs to send role changes.
    /// </summary>
    private ManageAccessMemberViewModel BuildMember(ShareUser user)
    {
        return ManageAccessMemberViewModel.Create(
            _itemPath,
            BuildRoleOption(user.Access),
            user,
            _sharingDataAccess);
    }

    public static RoleOptionViewModel BuildRoleOption(ShareAccess access)
    {
        // Only the NoAccess option carries an icon, looked up from the application resources by
        // key; FindResource throws if the key is missing.
        System.Windows.Media.ImageSource? customIconResourceKey = access == ShareAccess.NoAccess
            ? (System.Windows.Media.ImageSource)global::System.Windows.Application.Current.FindResource("UserRemoveIconSource")
            : null;

        return new RoleOptionViewModel(
            access,
            MapRoleDisplay(access),
            MapRoleDescription(access),
            customIconResourceKey);
    }

    private IReadOnlyList<ManageAccessMemberViewModel> BuildSharedMembers(ShareUser[]? users)
    {
        if (users == null || users.Length == 0)
        {
            return [];
        }

        return users.Where(u => !u.IsMe)
            .Select(BuildMember)
            .ToArray();
    }

    /// <summary>
    /// The link secret and secure code arrive as byte arrays and are stored as Base64 text; the
    /// link id is the link user's identity.
    /// </summary>
    private static ShareLinkData BuildShareLink(ShareLinkInfo info, ShareUser user) =>
        new ShareLinkData
            {
                ShareLinkId = user.Identity,
                LinkSecret = Convert.ToBase64String(info.LinkSecret),
                ExpirationDate = info.ExpirationDate,
                SecureCode = Convert.ToBase64String(info.SecureCode),
            };

    /// <summary>
    /// An access value not listed falls back to its enum name.
    /// </summary>
    public static string MapRoleDisplay(ShareAccess access) =>
        access switch
        {
            ShareAccess.NoAccess => Translations.RemoveAccessLabel,
            ShareAccess.Owner => Translations.OwnerRoleLabel,
            ShareAccess.Editor => Translations.EditorRoleLabel,
            ShareAccess.Viewer => Translations.ViewerRoleLabel,
            _ => access.ToString(),
        };

    /// <summary>
    /// NoAccess and Owner get no description (null), while an unlisted value gets an empty string
    /// instead.
    /// </summary>
    public static string? MapRoleDescription(ShareAccess access)
    {
        return access switch
        {
            ShareAccess.NoAccess => null,
            ShareAccess.Owner => null,
            ShareAccess.Editor => Translations.EditorRoleDescription,
            ShareAccess.Viewer => Translations.ViewerRoleDescription,
            _ => string.Empty,
        };
    }
}
