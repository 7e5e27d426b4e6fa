/*
 * Turns a Locker into the sidebar row view model that matches its state. GetLockerListItemType
 * sorts the locker into one of four kinds, and Create maps that kind to a concrete view model
 * class, which Autofac then builds. The Locker is handed to that class's constructor, and every
 * other dependency comes from the container.
 */
using System;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Sidebar.LeftSideBar.ViewModels;
using EvriLix.SystemBase.Utils;
using EvriLix.CloudUI.ViewModels;
using EvriLix.MigrationUI.ViewModels;
using Autofac;

namespace EvriLix.Sidebar.LeftSideBar.Factories
{
    [AppScope(Scope.Parent)]
    public class SideBarItemViewModelFactory : ILockerListItemViewModelFactory
    {
        private readonly IComponentContext _componentContext;

        public SideBarItemViewModelFactory(IComponentContext componentContext)
        {
            _componentContext = componentContext;
        }

        public LockerListItemType GetLockerListItemType(Locker locker)
        {
            // This check comes first, so a cloud locker that is transferring or not accessible
            // shows as Inaccessible and never as Cloud or Outdated.
            if (locker.IsNotAccessible || locker.SyncStatus == LockerStatus.Transferring) {
                return LockerListItemType.Inaccessible;
            }

            if (!locker.IsCloudLocker()) 
            {
                return LockerListItemType.Local;
            }

            // From here on the locker is a cloud locker: it is Cloud only if it has the newest
            // container version, and Outdated otherwise.
            return locker.HasNewestContainerVersion()
                ? LockerListItemType.Cloud
                : LockerListItemType.Outdated;
        }

        public ILockerListItemViewModel Create(Locker locker)
        {
            var type = GetLockerListItemType(locker);

            // The default arm is reached only if LockerListItemType has a value not matched here.
            var viewModelType = type switch
            {
                LockerListItemType.Local => typeof(LocalLockerSideBarItemViewModel),
                LockerListItemType.Cloud => typeof(CloudLockerSideBarItemViewModel),
                LockerListItemType.Inaccessible => typeof(InaccessibleLockerSideBarItemViewModel),
                LockerListItemType.Outdated => typeof(MigrationSideBarItemViewModel),
                _ => throw new ArgumentOutOfRangeException("viewModelTypeEnum", "Specified locker list item type does not exist!"),
            };
            
            // The TypedParameter fills the constructor parameter of type Locker with this locker,
            // and the container resolves the rest of that constructor's parameters.
            return (ILockerListItemViewModel)_componentContext.Resolve(viewModelType, new TypedParameter(typeof(Locker), locker));
        }
    }
}
