/*
 * Contract for caching a folder's children by parent journal and node id, so that siblings with
 * the same name can be looked up, with invalidation per parent or per whole journal.
 */
using System;
using System.Collections.Generic;

using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Core.Services;

internal interface IDuplicateNameCache
{
    void RecordSiblings(
        Guid parentJournalId,
        Guid parentNodeId,
        IReadOnlyList<Node> siblings);

    Node[] TryGetDuplicates(Guid parentJournalId, Guid parentNodeId, string name);

    bool HasSameNameSibling(Guid parentJournalId, Guid parentNodeId, Guid selfNodeId, string name);

    void InvalidateParent(Guid parentJournalId, Guid parentNodeId);

    void InvalidateJournal(Guid journalId);
}
