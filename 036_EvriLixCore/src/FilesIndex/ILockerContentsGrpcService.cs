/*
 * Declares the locker index queries with every result wrapped in Result. Subscribing takes the
 * same path, depth and filter as a contents query and returns IndexFile items, while unsubscribing
 * needs only the locker id and relative path.
 */
using System;
using System.Threading.Tasks;

using EvriLix.Core.Functional;
using EvriLix.Data.FileIndex;

namespace EvriLix.Core.FilesIndex
{
    public interface ILockerContentsGrpcService
    {
        Task<Result<IndexFile[]>> GetLockerContents(Guid lockerId, string relativePath, int recursionDepth, string filter);
        Task<Result<IndexFile[]>> SubscribeToPathUpdates(Guid lockerId, string relativePath, int recursionDepth, string filter);
        Task<Result<IndexFile>> FindItemByPath(Guid lockerId, string relativePath);
        Task<Result<long>> GetLockerSize(Guid lockerId);
        Task<Result> UnsubscribeFromPathUpdates(Guid lockerId, string relativePath);
    }
}
