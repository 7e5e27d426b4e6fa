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
    Create = Add, CREATE = Add, CreateFile = Add, CreateFolder = Add, CreatePlaceholder = Add, Upload = Add,
    NewFile = Add, NewFolder = Add, DIR_CREATE = Add, AddFile = Add, Added = Add, RenameToLocker = Add,
    Hydrate = Add, RemoveCloudFilter = Add,
    RENAME = Rename, Renamed = Rename, RenameFile = Rename, Write = Rename, ConvertToPlaceholder = Rename,
    DELETE = Delete, Deleted = Delete, DeleteFile = Delete, DeleteDir = Delete, Dispose = Delete,
    UpdateContents = Update, Changed = Update, UploadFile = Update,
    METADATA_UPDATE = Move, MoveFile = Move, Moved = Move, Move_replace_existing = Move, NonAtomicSave = Move,
    ChangeFileTreePath = Move
}
