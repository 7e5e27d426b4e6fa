using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Contracts;

/// <summary>Outcome of creating one placeholder within a bulk creation.</summary>
internal sealed record BulkCreateResult(Node Node, FileId FileId, Exception? Error);
