/*
 * Reads a path's size, with a container flag, and a modification date that may be null.
 */
using System;

namespace EvriLix.FileSystem.Shared.Services.FileMetadataService;

public interface IFileMetadataService
{
    long GetFileSize(string path, bool isContainer);

    DateTime? GetFileModifiedDate(string path);
}
