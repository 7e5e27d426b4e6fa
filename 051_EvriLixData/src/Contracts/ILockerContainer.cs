/*
 * Extends a container with locker state: names, and the encrypted, decrypted and location paths.
 * It also covers mount, active and cloud-sync flags, a folder update listener, and the locker's
 * contents read synchronously or asynchronously.
 */
namespace EvriLix.Data.Contracts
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
        System.DateTime Activated { get; }
        void UpdateName(string newName);
        /// <summary>
        /// Write-only: callers can set this flag but cannot read it through this contract.
        /// </summary>
        bool DeactivateOnFilesCacheClear { set; }
        bool IsCloudSyncing { get; set; }
        bool CanStartCloudSync();
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetLockerContentsAsync();
        System.Collections.Generic.IEnumerable<string> GetLockerContents();
    }
}
