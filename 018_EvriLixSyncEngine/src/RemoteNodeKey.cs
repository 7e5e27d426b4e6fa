namespace EvriLix.SyncEngine;

// A node's identity in the remote: its journal and its node id.
internal readonly record struct RemoteNodeKey(Guid JournalId, Guid NodeId);
