/*
 * Contract that creates placeholders from file operation requests, given a set of Guid file ids.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal interface IReconcilerPlaceholderCreator
{
    void CreateMissingPlaceholders(FileOperationRequest[] requests, HashSet<Guid> fileIds);
}
