using System.Collections.Generic;

namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// A locker's sync result: whether the sync succeeded, and its files with their statuses.
    /// </summary>
    public interface ICloudSyncResult
    {
        bool Success { get; }

        List<ICloudFile> Files { get; }
    }
}
