/*
 * Extends IContainer with a locker's names, encrypted and decrypted paths, and its mount, activity
 * and cloud sync state.
 */
using EvriLix.Core.FileSystem;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface ILockerContainer : IContainer
    {
        ILockerFolderUpdateListener FolderUpdateListener { get; set; }

        string ExtendedName { get; }

        bool IsCloudLocker { get; }

        string Name { get; }

        string EncryptedPath { get; }

        string LockerLocation { get; }

        string DecryptedPath { get; set; }

        bool IsMounted { get; set; }

        bool IsActive { get; set; }

        DateTime Activated { get; }

        void UpdateName(string newName);

        /// <summary>
        /// This property is write-only, so the interface gives callers no way to read it back.
        /// </summary>
        bool DeactivateOnFilesCacheClear { set; }

        bool IsCloudSyncing { get; set; }

        bool CanStartCloudSync();
        /// <summary>
        /// Lists the locker's contents as strings, either asynchronously or synchronously.
        /// </summary>
        Task<IEnumerable<string>> GetLockerContentsAsync();
        IEnumerable<string> GetLockerContents();
    }
}
