/*
 * Keeps the in-memory list of mounted locker containers and answers queries about it. Containers
 * enter through MarkLockerMounted, which also publishes a mounted event, and leave through the
 * unmount methods. The path-based IsMounted lookups also drop a found entry whose container
 * reports it is unmounted or whose decrypted folder is gone. Most lookups match the encrypted Path
 * ignoring case; destination lookups match the decrypted path instead. SetActive switches the
 * active flag, deferring deactivation while a container's file cache is not clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediatR;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using IO = EvriLix.SystemBase.IO;

namespace EvriLix.FileSystem.Mounter.Services
{
    [AppScope(Scope.ProcessSingleton, isChildScope: true, appUsing: AppUsing.FileSystemMounter)]
    public partial class LockerMountInfoManager : ILockerMountInfoManager, ILockerMountInfoService
    {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMediator _mediator;
        private readonly IMelranexLogger _logger;

        private readonly List<ILockerContainer> _mountedLockers = new List<ILockerContainer>();
        
        public LockerMountInfoManager(ITrayLockerManager trayLockerManager, IMediator mediator, IMelranexLogger logger)
        {
            _trayLockerManager = trayLockerManager;
            _mediator = mediator;
            _logger = logger;
        }

        public bool IsMounted(ILockerContainer lockerContainer) => IsMounted(lockerContainer.Path, out var _);
        /// <summary>
        /// Only the first case-insensitive match is checked and possibly removed; a second entry
        /// with the same path stays in the list.
        /// </summary>
        public bool IsMounted(string path, out ILockerContainer lockerContainer)
        {
            lockerContainer = _mountedLockers.FirstOrDefault(ml => ml.Path.EqualsIgnoringCase(path));
            
            RemoveIfNotMounted(ref lockerContainer);
            
            return lockerContainer != null;
        }
        public bool IsMounted(string path) => IsMounted(path, out var _);
        /// <summary>
        /// The id is turned into a path through the tray locker manager. An unknown id gives false
        /// with a null container.
        /// </summary>
        public bool IsMounted(Guid lockerID, out ILockerContainer lockerContainer)
        {
            var locker = _trayLockerManager.FindLocker(lockerID);
            if (locker == null)
            {
                lockerContainer = null;
                return false;
            }

            return IsMounted(locker.Path, out lockerContainer);
        }
        public bool IsMounted(Guid lockerID) => IsMounted(lockerID, out var _);
        private void RemoveIfNotMounted(ref ILockerContainer lockerContainer)
        {
            // Keeps the entry when nothing was found, or when it reports mounted and its decrypted
            // folder exists. Otherwise it removes the entry and clears the caller's variable, so
            // IsMounted returns false.
            if ((lockerContainer?.IsMounted ?? true) && (lockerContainer == null || IO.DirectoryExists(lockerContainer.DecryptedPath)))
            {
                return;
            }
            
            _mountedLockers.Remove(lockerContainer);
            lockerContainer = null;
        }

        /// <summary>
        /// There is no duplicate check, so mounting the same container twice lists it twice. Each
        /// call to the container overload of MarkLockerUnmounted removes one occurrence.
        /// </summary>
        public void MarkLockerMounted(ILockerContainer lockerContainer)
        {
            _mountedLockers.Add(lockerContainer);
            PublishLockerMountedEvent(lockerContainer.Path, lockerContainer.DecryptedPath);
        }

        public void MarkLockerUnmounted(ILockerContainer lockerContainer)
        {
            _mountedLockers.Remove(lockerContainer);
        }

        public void MarkLockerUnmounted(string path)
        {
            // Iterates over a snapshot array, so every entry with a matching path is removed even
            // though the list changes during the loop.
            GetMountedLockersByPath(path).ForEach(MarkLockerUnmounted);
        }

        public void MarkAllLockersUnmounted()
        {
            _mountedLockers.Clear();
        }

        public ILockerContainer[] GetMountedLockers()
        {
            return _mountedLockers.ToArray();
        }

        public ILockerContainer[] GetMountedLockersByPath(string path)
        {
            return _mountedLockers.Where(ml => ml.Path.EqualsIgnoringCase(path)).ToArray();
        }

        public ILockerContainer GetLockerContainerForDestinationPath(string pathInDestination)
        {
            // Plain case-sensitive prefix match; the first mounted container whose decrypted path
            // is a prefix ending at a folder boundary wins.
            return _mountedLockers.FirstOrDefault(m => IsWithinFolder(pathInDestination, m.DecryptedPath));
        }

        private static bool IsWithinFolder(string path, string folder)
        {
            if (!path.StartsWith(folder)) return false;
            // Example: with folder C:\M, both C:\M\a and C:\M itself match, while C:\Mx fails at
            // the character x.
            if (path.Length == folder.Length || folder.EndsWith("\\") || folder.EndsWith("/")) return true;
            var next = path[folder.Length];
            return next == '\\' || next == '/';
        }

        public ILockerContainer GetInactive()
        {
            // Picks the inactive container with the latest Activated value. Returns null when
            // every container is active or the list is empty.
            return _mountedLockers.OrderByDescending(ml => ml.Activated).FirstOrDefault(ml => !ml.IsActive);
        }

        /// <summary>
        /// For a container matching the path, a deactivation is only recorded in
        /// DeactivateOnFilesCacheClear while its folder listener's cache is not clear. Otherwise
        /// the flag is set, and an activated event is published on activation. With
        /// deactivateLockers true, each other container whose cache is clear is deactivated, and
        /// the rest keep their state.
        /// </summary>
        public void SetActive(string path, bool isActive, bool deactivateLockers)
        {
            foreach (var lockerContainer in _mountedLockers)
            {
                if(lockerContainer.Path.EqualsIgnoringCase(path))
                {
                    if (!isActive && !lockerContainer.FolderUpdateListener.IsCacheClear)
                    {
                        lockerContainer.DeactivateOnFilesCacheClear = true;
                    }
                    else
                    {
                        lockerContainer.IsActive = isActive;
                        if (lockerContainer.IsActive)
                        {
                            PublishLockerActivatedEvent(path, lockerContainer.DecryptedPath);
                        }
                    }

                    continue;
                }

                if (deactivateLockers && lockerContainer.FolderUpdateListener.IsCacheClear)
                {
                    lockerContainer.IsActive = false;
                }
            }
        }

        public void SetActive(string path, bool isActive)
        {
            SetActive(path, isActive, false);
        }
    }
}
