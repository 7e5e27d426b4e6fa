/*
 * Keeps an in-memory map of the items under the sync root, in which each file ID points to its
 * parent's file ID, and updates that map from the volume's change journal. Refresh reads journal
 * records after the last processed USN. It adds created items and items moved in, reparents items
 * that move, and drops deleted items. Items moved out are dropped together with everything beneath
 * them. An item joins only if its parent is already in the map, so the map must already hold
 * entries before Refresh can grow it.
 */
using System;
using System.Collections.Generic;
using EvriLix.FileSystem.ChangeJournal;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using System.Linq;

namespace EvriLix.FileSystem.Services;

internal class FileIdCache : IFileIdCache
{
    #region private variables

    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    /// <summary>
    /// Value represents parent folder fileId.
    /// </summary>
    private readonly Dictionary<FileId, FileId> _itemsUnderSyncRoot = new();

    /// <summary>
    /// USN of the last record applied; the next Refresh starts reading from here.
    /// </summary>
    private Usn _lastProcessedUsn;
    /// <summary>
    /// Set once any record has been applied. The next read starts at that record's own USN, so the
    /// first entry returned is skipped.
    /// </summary>
    private bool _skipSeen;

    #endregion private variables

    public FileIdCache(ISyncRootPathProvider pathProvider, ICloudFilterApiV4 cloudFilterApi, IFileOperationWrapper fileOperationWrapper)
    {
        _pathProvider = pathProvider;
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public FileId SyncRootFileId { get; private set; }

    /// <summary>
    /// Returns the live dictionary, not a copy, so callers see every later change and can also
    /// modify the cache.
    /// </summary>
    public Dictionary<FileId, FileId> ItemsUnderSyncRoot => _itemsUnderSyncRoot;

    public void Refresh()
    {
        using var driveHandle = _pathProvider.GetSyncRootDriveHandle();

        var changeJournalAccess = new ChangeJournalAccess(driveHandle, null);

        // All reasons are requested here; the loop below acts only on creations, rename new-names
        // and deletions.
        var entries = changeJournalAccess.GetEntries(_lastProcessedUsn, ChangeReason.All, false, TimeSpan.FromMinutes(1));
        if (_skipSeen)
        {
            entries = entries.Skip(1);
        }

        foreach (var entry in entries.OfType<ChangeJournalEntryVersion2or3>())
        {
            // Advanced for every record, including ones that change nothing, so those records are
            // not read again.
            _lastProcessedUsn = entry.UniqueSequenceNumber;
            _skipSeen = true;

            // HasFlag is used because one record can carry several reasons. TryAdd leaves an
            // existing entry untouched if the item is already known.
            if (entry.Reason.HasFlag(ChangeReason.FileCreate) && _itemsUnderSyncRoot.ContainsKey(entry.ParentReferenceNumber))
            {
                _itemsUnderSyncRoot.TryAdd(entry.ReferenceNumber, entry.ParentReferenceNumber);
            }

            // Exact equality: only a record whose reason is purely the new-name half of a rename
            // counts as a move. Moving under a tracked parent adds or reparents the item. Moving
            // out removes it along with its descendants.
            if (entry.Reason == ChangeReason.RenameNewName)
            {
                if (_itemsUnderSyncRoot.ContainsKey(entry.ReferenceNumber))
                {
                    if (_itemsUnderSyncRoot.ContainsKey(entry.ParentReferenceNumber))
                    {
                        _itemsUnderSyncRoot[entry.ReferenceNumber] = entry.ParentReferenceNumber;
                    }
                    else
                    {
                        RemoveWithDescendants(entry.ReferenceNumber);
                    }
                }
                else if (_itemsUnderSyncRoot.ContainsKey(entry.ParentReferenceNumber))
                {
                    _itemsUnderSyncRoot.Add(entry.ReferenceNumber, entry.ParentReferenceNumber);
                }
            }

            // Exact equality, so a record that combines FileDelete with other reasons does not
            // remove the item. Only the item itself is removed here.
            if (entry.Reason == ChangeReason.FileDelete)
            {
                _itemsUnderSyncRoot.Remove(entry.ReferenceNumber);
            }
        }
    }

    /// <summary>
    /// Builds a parent-to-children lookup once, before anything is removed, then walks it
    /// depth-first with a stack. For example, with A under the root, B under A and C under B,
    /// removing A also removes B and C.
    /// </summary>
    private void RemoveWithDescendants(FileId fileId)
    {
        var children = _itemsUnderSyncRoot.ToLookup(pair => pair.Value, pair => pair.Key);
        var pending = new Stack<FileId>();
        pending.Push(fileId);
        while (pending.Count > 0)
        {
            var current = pending.Pop();
            _itemsUnderSyncRoot.Remove(current);
            foreach (var child in children[current])
            {
                pending.Push(child);
            }
        }
    }
}
