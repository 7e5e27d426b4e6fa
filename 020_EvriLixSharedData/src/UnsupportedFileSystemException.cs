/*
 * Exception for a drive whose file system is not NTFS, exposing the drive and file system names.
 */
using System;

namespace EvriLix.Shared.Data;

public class UnsupportedFileSystemException : Exception
{
    public string Drive { get; }
    public string FileSystem { get; }

    public UnsupportedFileSystemException(string drive, string fileSystem)
        : base($"Drive {drive} uses {fileSystem}, but EvriLix requires NTFS.")
    {
        Drive = drive;
        FileSystem = fileSystem;
    }
}
