/*
 * One void call taking a FileOperationRequest array and a GUID set to create missing placeholders.
 */
using System;
using System.Collections.Generic;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Contracts;

internal interface IReconcilerPlaceholderCreator
{
    void CreateMissingPlaceholders(FileOperationRequest[] requests, HashSet<Guid> fileIds);
}
