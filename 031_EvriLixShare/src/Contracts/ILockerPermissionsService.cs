/*
 * Declares permission changes on a shared item for three kinds of recipient: an identity key, a
 * pending email, or a group folder.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using System;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface ILockerPermissionsService
{
    Task<Result> ChangeEmailPermissions(Guid itemId, Guid receiverIdentityKeyId, AclEnum role);
    Task<Result> ChangePendingEmailPermissions(Guid itemId, string receiverEmail, AclEnum role);
    Task<Result> ChangeGroupPermissions(Guid itemId, Guid folderId, AclEnum role);
}
