namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// NoOp leaves the file alone when content changed, since a rename cannot fix it.
/// </summary>
internal enum PathResolution
{
    NoOp,           // hard desync — hash changed
    RenameLocal,    // soft desync — name/path differs, hash matches → rename local file
    PushPath,       // local is ahead of remote on path → push change to remote
}
