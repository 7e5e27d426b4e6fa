namespace EvriLix.Shared.Data;

public enum JobType
{
    /// <summary>
    /// Implicit numbering; inserting a member shifts every later value.
    /// </summary>
    Upload,
    Update,
    Rename,
    Delete,
    Download,
    CreateLocker,
    DeleteLocker,
    RenameLocker,

    // An upload under the name that the V4 jobs report.
    Add = Upload,
}
