/*
 * Contract for applying one cloud file's sync status to the index and resolving its local path.
 */
using System;
using EvriLix.Core.Contracts;
using EvriLix.Data.Contracts;

namespace EvriLix.Services.Index.Contracts;
public interface IFileSyncStatusService
{
    bool TryHandleSingleFileSyncStatus(ICloudFile cloudFile, string rootFolder);

    string GetFilePath(ICloudFile cloudFile, string rootFolder);
}
