using System;
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract.Internal
{
    public interface IFileThumbnailRetrievalServiceCallback
    {
        /// <summary>
        /// Receives a batch of icon changes for talleto.
        /// </summary>
        Task ProcessBatchItems(Guid lockerId, FileIconChanges[] fileIconChanges);
    }
}
