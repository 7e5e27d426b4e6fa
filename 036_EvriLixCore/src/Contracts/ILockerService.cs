using System;
using System.Threading.Tasks;
using EvriLix.Api.Contracts.Container;
using EvriLix.Core.Functional;
using EvriLix.Core.Models;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// The tray's locker hub (EvriLix.SysTray.Services.LockerService): asks to open a locker, and holds the
    /// mount, unmount, rename and delete operations that the mounter assigns to it.
    /// </summary>
    public interface ILockerService
    {
        event EventHandler<OpenLockerWithSourceRequest> OpenLocker;

        Func<Locker, Task<Result<CloudOperationMountResponse>>> MountCloud { get; set; }

        Func<CloudOperationMountResponse, Task> UnmountCloud { get; set; }

        Func<ILockerContainer, bool, Task<LockerLoadResult>> Mount { get; set; }

        Func<ILockerContainer, Task<bool>> Unmount { get; set; }

        Func<string, ILockerContainer> GetMounted { get; set; }

        Func<ILockerContainer, Task<bool>> IsLockerInUse { get; set; }

        Func<Locker, string, Task<Result>> RenameLocal { get; set; }

        Func<Locker, bool, Task<bool>> DeleteLocker { get; set; }

        Func<Locker, Task<Result>> UnmountLockerAndMountNext { get; set; }

        Func<Locker, ItemContainerKeys, Task<Result>> RestoreLocker { get; set; }

        Func<Locker, ContainerConfigAndShareListItems, Task<Result>> UpdateLocker { get; set; }

        Action<string> AfterLockerSuccessfulMount { get; set; }

        void ChangeLocker(OpenLockerWithSourceRequest args);
    }
}
