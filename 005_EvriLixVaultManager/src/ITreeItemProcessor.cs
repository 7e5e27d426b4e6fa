/*
 * Contract for a step that receives a decrypted file tree and returns nothing, so implementations
 * change the tree in place.
 */
using System;
using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager;

internal interface ITreeItemProcessor
{
    void Process(Guid lockerId, DecryptedLockerFileTree fileTree);
}
