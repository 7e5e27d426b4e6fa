using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager.Contracts;

/// <summary>
/// Interface to main logic to process filetree.zero to keep up-to-date with vault items and HTTP API.
/// </summary>
internal interface ITreeItemProcessor
{
    /// <summary>
    /// Takes the already decrypted tree of the locker with this id.
    /// </summary>
    public void Process(Guid lockerId, DecryptedLockerFileTree fileTree);
}
