/*
 * Declares asynchronous locker creation in a destination folder, returning a Result that wraps
 * LockerCreateResult, with a settable event label and analytics category.
 */
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.FileSystem.Shared.Structure;
using System.Threading.Tasks;

namespace EvriLix.FileSystem.Shared.Interfaces
{
    public interface ILockerCreatorPreparator
    {
        string EventLabel { get; set; }
        AnalyticsCategory EventCategory { get; set; }

        /// <summary>
        /// Only destination is required; keepOriginal defaults to false, and file and
        /// progressHandler default to null.
        /// </summary>
        Task<Result<LockerCreateResult>> Create(Folder destination, bool keepOriginal = false, FileStructureItem file = null, IFileSystemOperationProgressHandler progressHandler = null);
    }
}
