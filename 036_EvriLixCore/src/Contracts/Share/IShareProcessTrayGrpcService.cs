/*
 * Declares async share actions that each return a Result: accept, decline or leave a locker,
 * remove user or group access, and invalidate locker or file links by temporary user id.
 */
using System;
using System.Threading.Tasks;

using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts.Share
{
    public interface IShareProcessTrayGrpcService
    {
        Task<Result> AcceptShare(Guid lockerId);
        Task<Result> DeclineShare(Guid lockerId);
        Task<Result> LeaveLocker(Guid lockerId);
        Task<Result> RemoveUserShare(Guid lockerId, string email);
        Task<Result> RemoveGroupShare(Guid lockerId, Guid groupId);
        Task<Result> InvalidateLockerShareUrl(Guid temporaryUserId);
        Task<Result> InvalidateFileShareUrl(Guid temporaryUserId);
    }
}
