/*
 * Declares a yes-or-no check that decides whether a FileOperationRequest gets processed.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem;

internal interface IFileChangeFilter
{
    bool ShouldBeProcessed(FileOperationRequest change);
}
