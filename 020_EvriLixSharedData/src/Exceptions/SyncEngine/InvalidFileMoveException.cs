namespace EvriLix.Shared.Data.Exceptions.SyncEngine;

/// <summary>
/// There are some cases where a folder can be moved into a different folder by the system, this usually means synchronizing a folder whose
/// local state has changed but it wasn't tracked properly for that folder.
/// Example: some synced subfolder has been deleted while the app was offline.
/// </summary>
public class InvalidFileMoveException() : SyncEngineException("File can't be moved to this directory");
