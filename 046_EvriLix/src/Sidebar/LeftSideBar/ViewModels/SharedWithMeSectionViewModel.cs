/*
 * The sidebar section for lockers the user does not own. It keeps only items without Owner
 * permission, and it saves its expanded state in user settings. It is visible only while it holds
 * lockers.
 */
using System.Collections.Specialized;
using System.Linq;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    [AppScope(Scope.Parent)]
    public class SharedWithMeSectionViewModel : LockersSectionViewModel, ILockersSectionViewModel
    {
        private readonly IUserSettingsManager _userSettingsManager;

        public SharedWithMeSectionViewModel(ILockerListItemsManager sideBarItemsManager, IUserSettingsManager userSettingsManager) : base(sideBarItemsManager)
        {
            _userSettingsManager = userSettingsManager;
        }

        public override int OrderNo => 20;

        /// <summary>
        /// A computed property with no setter; OnItemsChanged raises its change notification.
        /// </summary>
        public bool IsVisible => Lockers.Any();

        /// <summary>
        /// The opposite of the main section's filter: any permission other than Owner.
        /// </summary>
        public override System.Func<ILockerListItemViewModel, bool> ItemsPredicate => i => i.Value.Permission != AclEnum.Owner;

        public override LockersSectionType SectionType => LockersSectionType.SharedSection;

        public override bool IsExpanded {
            get => base.IsExpanded;
            set
            {
                // Also writes the value to user settings, including the restore in
                // OnActivateAsync.
                base.IsExpanded = value;
                _userSettingsManager.SetIsSharedSectionExpanded(value);
            }
        }

        protected override void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(sender, e);
            // Needed because IsVisible depends on Lockers and would otherwise not refresh when
            // items change.
            NotifyOfPropertyChange(nameof(IsVisible));
        }

        protected async override System.Threading.Tasks.Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            IsExpanded = _userSettingsManager.GetIsSharedSectionExpanded();
            await base.OnActivateAsync(cancellationToken);
        }
    }
}
