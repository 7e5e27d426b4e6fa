using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
namespace EvriLix.SyncEngine.Core.Decision;
/// <summary>
/// Create a placeholder for a node that is not yet locally present.
/// </summary>
internal sealed record CreatePlaceholderAction(
	Node Node,
	string ParentPath,
	bool PopulateChildren = false,
	string? LocalFileName = null) : InlineAction;
/// <summary>
/// Update an existing placeholder (metadata change) and mark it in-sync in state DB.
/// </summary>
internal sealed record UpdatePlaceholderAction(
	FileId FileId,
	Node Node,
	Usn Usn,
	bool Dehydrate = false,
	bool MarkInSync = true) : InlineAction;
/// <summary>
/// Convert an existing full-content file into a placeholder without rewriting content.
/// </summary>
internal sealed record ConvertToPlaceholderAction(
	FileId FileId,
	Node Node,
	bool MarkInSync = true) : InlineAction;
/// <summary>
/// Delete a local file or directory tracked in state DB for a node that no longer exists remotely.
/// </summary>
internal sealed record DeleteLocalAction(
	FileId FileId) : InlineAction;
