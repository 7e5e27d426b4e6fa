/*
 * Sets an AclEnum role on an item for three kinds of receiver, each returning a Result. A receiver
 * can be identified by an identity key id, as a pending receiver by email address, or as a group
 * by folder id.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Contracts {
    public interface ILockerPermissionsGrpcService {
        Task<Result> ChangeEmailItemPermissions(Guid itemId, Guid receiverIdentityKeyId, AclEnum role);
        Task<Result> ChangePendingEmailItemPermissions(Guid itemId, string receiverEmail, AclEnum role);
        Task<Result> ChangeGroupPermissions(Guid itemId, Guid folderId, AclEnum role);
    }
}
