namespace EvriLix.Shared.Data;

public enum FileOperation
{
    /// <summary>
    /// Add is 0, so an unset field reads as Add.
    /// </summary>
    Add,           // File or directory created
    Rename,        // File or directory renamed
    Delete,        // File or directory deleted
    Update,        // File content changed
    Move,          // File or directory moved to different directory

    // The same operations under the names that other versions' callers read and set.
    Create = Add, CREATE = Add, CreateFile = Add, DIR_CREATE = Add, AddFile = Add, RenameToLocker = Add,
    Hydrate = Add,
    RENAME = Rename, Renamed = Rename, RenameFile = Rename,
    DELETE = Delete, Deleted = Delete, DeleteFile = Delete, DeleteDir = Delete,
    UpdateContents = Update, Changed = Update, UploadFile = Update,
    METADATA_UPDATE = Move, MoveFile = Move, ChangeFileTreePath = Move
}
