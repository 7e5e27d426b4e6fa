/*
 * Contract for decrypting a vault item into either a locker definition or a locker file tree.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager;

internal interface IValueDecryptor
{
    Task<DecryptedLockerDefinition> GetFolderValue(VaultItem item);
    Task<DecryptedLockerFileTree> GetFileList(VaultItem item);
}
