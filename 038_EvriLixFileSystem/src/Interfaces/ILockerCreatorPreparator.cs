/*
 * Declares creating a locker in a destination folder and returns a Result wrapping a
 * LockerCreateResult. The analytics label and category are settable properties. keepOriginal
 * defaults to false, and the file and progress handler default to null.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.FileSystem.Structure;

namespace EvriLix.FileSystem.Interfaces
{
    public interface ILockerCreatorPreparator
    {
        string EventLabel { get; set; }

        AnalyticsCategory EventCategory { get; set; }

        Task<Result<LockerCreateResult>> Create(Folder destination, bool keepOriginal = false, FileStructureItem file = null, IFileSystemOperationProgressHandler progressHandler = null);
    }
}
