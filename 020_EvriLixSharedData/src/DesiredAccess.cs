using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Certain desired access parameters do not appear on
/// <see href="https://learn.microsoft.com/en-us/windows/desktop/FileIO/file-security-and-access-rights"/>
/// or <see href="https://learn.microsoft.com/en-us/windows/win32/api/winnt/ns-winnt-access_mask"/>
/// but still required by the native API.
/// </summary>
/// <see href="https://learn.microsoft.com/en-us/windows/win32/FileIO/file-access-rights-constants"/>
[Flags]
public enum DesiredAccess : uint
{
    /// <summary>
    /// Zero, so HasFlag(Metadata) is true for every value; test it with equality instead.
    /// </summary>
    Metadata = 0, // Special type of file access that enables an application to query device attributes.

    ListDirectory = (1 << 0), // Enumerates directory file list and properties.

    /// <summary>
    /// Read and Write are the generic rights in the two top bits, which is why the base is uint.
    /// </summary>
    Read = 0x80000000, // Allows reading the file stream via the files 'Data' field.

    Write = 0x40000000, // Allows writing and appending the file stream via the files 'Data' field.

    ReadControl = 0x00020000,

    WriteDac = 0x00040000, // Set discretionary access control (DACL) information on the filesystem's object

    Delete = 0x00010000, // Allows delete a file or directory from the file system via th filesystem DACL

    FileTraverse = (1 << 5), // Allows traversing a directory.

    None = Metadata, // No data access: opens the entry only to query or change its attributes.

    GenericRead = Read,

    GenericWrite = Write,

    FileReadAttributes = 0x00000080,

    WriteAttributes = 0x00000100,

    // None under the name that the V3 cloud filter API uses.
    Empty = None,

    // Read under the Win32 name that the migration's placeholder converter uses.
    GENERIC_READ = Read
}
