/*
 * Declares accepting, rejecting and leaving a shared item, and removing a share from a locker
 * either by user email or by group id.
 */
using EvriLix.Core.Functional;
using System;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface ILockerShareProcessService
{
    Task<Result> AcceptShare(Guid itemId);
    Task<Result> RejectShare(Guid itemId);

    Task<Result> RemoveUserShare(Guid lockerId, string email);

    Task<Result> RemoveGroupShare(Guid lockerId, Guid groupId);

    Task<Result> LeaveLocker(Guid itemId);
}
