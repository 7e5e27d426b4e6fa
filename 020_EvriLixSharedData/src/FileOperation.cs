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
    Move           // File or directory moved to different directory
}
