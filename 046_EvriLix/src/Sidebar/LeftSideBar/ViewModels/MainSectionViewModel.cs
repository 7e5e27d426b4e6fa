/*
 * The sidebar section for lockers the user owns. It filters the shared item list down to items
 * with Owner permission, and it saves its expanded state in user settings. It also shows a badge
 * when the list is empty. On activation it restores the expanded state and refreshes the badge. It
 * then picks the badge text from a feature toggle before the base class activates.
 */
using System.Windows;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.Languages;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Enums;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using EvriLix.Core.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    [AppScope(Scope.Parent)]
    public class MainSectionViewModel : LockersSectionViewModel, ILockersSectionViewModel
    {
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IFeatureToggleService _featureToggleService;

        private bool _isEmptyLockerListBadgeVisible;
        private string _emptyListBadgeText;

        public bool IsEmptyLockerListBadgeVisible {
            get => _isEmptyLockerListBadgeVisible;
            set => Set(ref _isEmptyLockerListBadgeVisible, value);
        }

        public string EmptyListBadgeText {
            get => _emptyListBadgeText;
            set => Set(ref _emptyListBadgeText, value);
        }

        /// <summary>
        /// Each assignment also writes the value to user settings, including the one made in
        /// OnActivateAsync.
        /// </summary>
        public override bool IsExpanded {
            get => base.IsExpanded;
            set
            {
                base.IsExpanded = value;
                _userSettingsManager.SetIsMainSectionExpanded(value);
            }
        }

        public MainSectionViewModel(ILockerListItemsManager sideBarItemsManager, ILockerDialogService lockerDialogService, IUserSettingsManager userSettingsManager, IFeatureToggleService featureToggleService) : base(sideBarItemsManager)
        {
            _lockerDialogService = lockerDialogService;
            _userSettingsManager = userSettingsManager;
            _featureToggleService = featureToggleService;
        }
        /// <summary>
        /// Sort key among sections; the shared section uses 20, so this section comes first.
        /// </summary>
        public override int OrderNo => 10;

        /// <summary>
        /// Keeps only items the user owns. The shared section uses the opposite test, so each item
        /// falls into exactly one of the two.
        /// </summary>
        public override System.Func<ILockerListItemViewModel, bool> ItemsPredicate => i => i.Value.Permission == AclEnum.Owner;

        public override LockersSectionType SectionType => LockersSectionType.MainSection;

        public void CreateLocker()
        {
            _lockerDialogService.ShowCreateNewLockerDialog(LockerSource.Sidebar);
        }

        protected override void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The base handler runs first, then the badge is refreshed from the new count.
            base.OnItemsChanged(sender, e);
            UpdateEmptyLockerBadge();
        }

        private void UpdateEmptyLockerBadge()
        {
            // The badge is visible exactly when the manager's Items collection is empty.
            IsEmptyLockerListBadgeVisible = LockerListItemsManager.Items.Count == 0;
        }

        protected async override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            IsExpanded = _userSettingsManager.GetIsMainSectionExpanded();
            UpdateEmptyLockerBadge();

            // The local name isOnlineStatusEnabled holds the result of
            // IsRemoveLocalLockersEnabled; when it is true, the general empty-state text is used,
            // and otherwise the local one.
            bool isOnlineStatusEnabled = await _featureToggleService.IsRemoveLocalLockersEnabled();
            EmptyListBadgeText = isOnlineStatusEnabled ? Strings.EmptyStateBlockText : Strings.LocalEmptyStateBlockText;
            
            // The base activation runs last, after the expanded state and badge are set.
            await base.OnActivateAsync(cancellationToken);
        }
    }
}
