/*
 * Offers one synchronous error-message call and four async notices. The notices cover locker
 * deletion finishing, a locker fix outcome by id, and the outcomes of file restores and hard
 * deletes, which carry the ids of the files that failed.
 */
using System;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IMessageGrpcService
    {
        void ShowErrorMessage(string message);
        Task SendLockerDeleteFinishedMessage();
        Task SendLockerFixFinishedMessage(Guid lockerId, bool success);
        Task SendFilesRestoredMessage(bool success, Guid[] failedFilesIds);
        Task SendFilesHardDeletedMessage(bool success, Guid[] failedFilesIds);
    }
}
