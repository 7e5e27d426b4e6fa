/*
 * Drives the manage-access page for one item path. Sharing data for the path comes from one
 * observable that takes a refresh subject and is delivered through the dispatcher time provider.
 * Owner, SharedMembers, HasSharedMembers, Linkshare and the copy-link badge are each derived from
 * that observable. The two action commands replace CurrentPageViewModel with a sub-page built by a
 * factory. Each sub-page gets NavigateToOverview to come back, which can also show the success
 * label and send another refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.UI.Core;
using EvriLix.UI.Sharing.Models;
using R3;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace EvriLix.UI.Sharing.ViewModels;

public partial class ManageAccessViewModel : BaseViewModel
{
    private readonly string _itemPath;
    private readonly ISharingDataAccess _sharingDataAccess;
    /// <summary>
    /// Passed to GetSharingDataObservable as its refresh signal. A value is pushed once at the end
    /// of construction and again whenever a sub-page returns asking for a refresh.
    /// </summary>
    private readonly Subject<Unit> _refreshSubject = new();

    /// <summary>
    /// Holds this view model while the overview is shown, or the add-people or copy-link sub-page
    /// while one is open.
    /// </summary>
    private object? _currentPageViewModel;

    [ObservableProperty]
    private bool _showSuccessLabel;

    [ObservableProperty]
    private string _successLabelText = string.Empty;

    [ObservableProperty]
    private string _header;
    
    public ObservableCollection<ManageAccessActionItemViewModel> Actions { get; } = new();

    public ManageAccessViewModel
    (
        string itemPath,
        ISharingDataAccess sharingDataAccess,
        Func<string, ShareModalGoBackAction, AddPeopleViewModel> addPeopleFactory,
        Func<string, LinkshareData, ShareModalGoBackAction, CopyLinkViewModel> copyLinkFactory,
        ITimeProvidersSource timeProvidersSource
    )
    {
        _itemPath = itemPath;
        _sharingDataAccess = sharingDataAccess;
        TimeProvider updatesTimeProvider = timeProvidersSource.Dispatcher;

        string itemName = ExtractItemName(itemPath);
        Header = string.Format(CultureInfo.CurrentCulture, Translations.ManageAccessHeaderFormat, itemName);
        SuccessLabelText = string.Format(CultureInfo.CurrentCulture, Translations.InvitesSentFormat, itemName);

        Observable<ItemSharingData> observable = sharingDataAccess.GetSharingDataObservable(itemPath, _refreshSubject.AsObservable()).ObserveOn(updatesTimeProvider);
        // Data without an owner is filtered out rather than mapped to null, so Owner keeps the
        // last owner it had.
        Owner = observable
            .Where(data => data?.Owner is not null)
            .Select(data => BuildMember(data.Owner))
            .ToBindableReactiveProperty(null);
        // Null data or an empty user list gives an empty list, and the current user is left out,
        // which matches HasSharedMembers below.
        SharedMembers = observable
            .Select(data => BuildSharedMembers(data?.UsersWithAccess))
            .ToBindableReactiveProperty<IReadOnlyList<ManageAccessMemberViewModel>>([]);
        HasSharedMembers = observable
            .Select(data => data is not null && data.UsersWithAccess.Any(u => !u.IsMe))
            .ToBindableReactiveProperty(false);
        // A link share is exposed only when both the link info and its user are present; the
        // copy-link page reads this value when it opens.
        Linkshare = observable
            .Select(data => data is null || data.LinkshareUser is null || data.Linkshare is null ? null : BuildLinkshare(data.Linkshare, data.LinkshareUser))
            .ToBindableReactiveProperty<LinkshareData?>(null);

        AddPeopleCommand = new RelayCommand(() =>
        {
            CurrentPageViewModel = addPeopleFactory(itemPath, NavigateToOverview);
        });

        CopyLinkCommand = new RelayCommand(() =>
        {
            CurrentPageViewModel = copyLinkFactory(itemPath, Linkshare.Value!, NavigateToOverview);
        });

        CurrentPageViewModel = this;

        var addPeopleAction = new ManageAccessActionItemViewModel(ManageAccessActionType.AddPeople, AddPeopleCommand)
        {
            Title = Translations.AddPeopleActionTitle,
            Description = Translations.AddPeopleActionSubtitle,
            BadgeText = new BindableReactiveProperty<string?>(null),
        };

        var copyLinkAction = new ManageAccessActionItemViewModel(ManageAccessActionType.CopyLink, CopyLinkCommand)
        {
            Title = Translations.CopyLinkActionTitle,
            Description = Translations.CopyLinkActionSubtitle,
            BadgeText = observable
                .Select(data => GetBadgeText(data?.Linkshare?.ExpirationDate))
                .ToBindableReactiveProperty(null),
        };

        Actions.Add(addPeopleAction);
        Actions.Add(copyLinkAction);

        // Owner is not offered as a choice, and Read appears as the remove-access option with its
        // own icon.
        RoleOptions =
        [
            BuildRoleOption(ShareAccess.View),
            BuildRoleOption(ShareAccess.Edit),
            BuildRoleOption(ShareAccess.Read),
        ];

        // Sent only after every property above has subscribed through ToBindableReactiveProperty,
        // so all of them are already listening when the first data arrives.
        _refreshSubject.OnNext(Unit.Default);
    }

    public RoleOptionViewModel[] RoleOptions { get; }

    public BindableReactiveProperty<ManageAccessMemberViewModel?> Owner { get; }

    public BindableReactiveProperty<IReadOnlyList<ManageAccessMemberViewModel>> SharedMembers { get; }

    public BindableReactiveProperty<bool> HasSharedMembers { get; }

    public BindableReactiveProperty<LinkshareData?> Linkshare { get; }

    public object? CurrentPageViewModel
    {
        get => _currentPageViewModel;
        private set => SetProperty(ref _currentPageViewModel, value);
    }

    private IRelayCommand AddPeopleCommand { get; }
    private IRelayCommand CopyLinkCommand { get; }

    [RelayCommand]
    public void SuccessLabelClose()
    {
        ShowSuccessLabel = false;
    }

    /// <summary>
    /// Passed to each sub-page factory as its go-back action. It restores the overview and, when
    /// asked, shows the success label and sends a refresh so that changes made on the sub-page show
    /// up in the lists.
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

    private string? GetBadgeText(DateTimeOffset? dateTimeOffset)
    {
        if (dateTimeOffset is null)
        {
            return null;
        }

        TimeSpan expirationTime = dateTimeOffset.Value - DateTimeOffset.UtcNow;

        if (expirationTime < TimeSpan.Zero)
        {
            return Translations.ShareLinkExpired;
        }

        string time;
        // Each unit is used only above one and a half of it, and Math.Round rounds halves to even.
        // So 2.125 days and 2.5 days both give "2 days", exactly 36 hours gives "1 day", and
        // exactly 90 minutes gives "1 hour".
        if (expirationTime > TimeSpan.FromDays(1.5))
        {
            time = $"{Math.Round(expirationTime.TotalDays)} days";
        }
        else if (expirationTime > TimeSpan.FromDays(1))
        {
            time = "1 day";
        }
        else if (expirationTime > TimeSpan.FromHours(1.5))
        {
            time = $"{Math.Round(expirationTime.TotalHours)} hours";
        }
        else if (expirationTime > TimeSpan.FromHours(1))
        {
            time = "1 hour";
        }
        else if (expirationTime > TimeSpan.FromMinutes(1.5))
        {
            time = $"{Math.Round(expirationTime.TotalMinutes)} minutes";
        }
        else
        {
            // Anything up to one and a half minutes reads as one minute, including a link that
            // expires exactly now.
            time = "1 minute";
        }

        return string.Format(Translations.ShareLinkExpiresInFormat, time);
    }

    public static string ExtractItemName(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return string.Empty;
        }

        // Trailing separators are removed first, so a folder path such as "Docs/Reports/" yields
        // "Reports" rather than an empty name. A path made only of separators returns empty.
        string normalizedPath = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return string.IsNullOrWhiteSpace(normalizedPath)
            ? string.Empty
            : Path.GetFileName(normalizedPath);
    }

    private ManageAccessMemberViewModel BuildMember(ShareUser? user)
    {
        return ManageAccessMemberViewModel.Create(_itemPath, BuildRoleOption(user.Access), user, _sharingDataAccess);
    }

    public static RoleOptionViewModel BuildRoleOption(ShareAccess access)
    {
        // FindResource throws if no resource with this key is found, so this needs a running WPF
        // application that defines it.
        ImageSource? icon = access == ShareAccess.Read
            ? (ImageSource)System.Windows.Application.Current.FindResource("UserRemoveIconSource")
            : null;

        return new RoleOptionViewModel(
            access,
            MapRoleDisplay(access),
            MapRoleDescription(access),
            icon
        );
    }

    private IReadOnlyList<ManageAccessMemberViewModel> BuildSharedMembers(ShareUser[]? users)
    {
        if (users is null || users.Length == 0)
        {
            return [];
        }

        return users.Where(u => !u.IsMe)
                .Select(BuildMember)
                .ToArray();
    }

    private static LinkshareData BuildLinkshare(LinkshareInfo info, ShareUser user)
    {
        // The link secret and secure code byte arrays are carried as Base64 strings. The link
        // share id is taken from the identity of the link share user, not from the link info.
        return new LinkshareData
        {
            LinkshareId = user.Identity,
            LinkSecret = Convert.ToBase64String(info.LinkSecret),
            ExpirationDate = info.ExpirationDate,
            SecureCode = Convert.ToBase64String(info.SecureCode),
        };
    }

    /// <summary>
    /// Read is labelled as removing access, matching its use as the remove option in RoleOptions,
    /// and unmapped values fall back to the enum name.
    /// </summary>
    public static string MapRoleDisplay(ShareAccess access) => access switch
    {
        ShareAccess.Read => Translations.RemoveAccessLabel,
        ShareAccess.Owner => Translations.OwnerRoleLabel,
        ShareAccess.Edit => Translations.EditorRoleLabel,
        ShareAccess.View => Translations.ViewerRoleLabel,
        _ => access.ToString(),
    };

    /// <summary>
    /// Unmapped values give an empty string, while Read and Owner give null.
    /// </summary>
    public static string? MapRoleDescription(ShareAccess access) => access switch
    {
        ShareAccess.Read => null,
        ShareAccess.Owner => null,
        ShareAccess.Edit => Translations.EditorRoleDescription,
        ShareAccess.View => Translations.ViewerRoleDescription,
        _ => string.Empty,
    };
}
