using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Services.Grpc
{
    /// <summary>
    /// The tray's side of ILockerPermissionsGrpcService, which the app calls to change a
    /// recipient's role on a shared locker.
    /// </summary>
    public class LockerPermissionsGrpcService : IGrpcService<ILockerPermissionsGrpcService>, IGrpcServiceBuilder, ILockerPermissionsGrpcService
    {
        private readonly ILockerPermissionsService _lockerPermissionsService;

        public LockerPermissionsGrpcService(ILockerPermissionsService lockerPermissionsService)
        {
            _lockerPermissionsService = lockerPermissionsService;
        }

        public Task<Result> ChangeEmailItemPermissions(Guid itemId, Guid receiverIdentityKeyId, AclEnum role)
        {
            return _lockerPermissionsService.ChangeEmailPermissions(itemId, receiverIdentityKeyId, role);
        }

        public Task<Result> ChangePendingEmailItemPermissions(Guid itemId, string receiverEmail, AclEnum role)
        {
            return _lockerPermissionsService.ChangePendingEmailPermissions(itemId, receiverEmail, role);
        }

        public Task<Result> ChangeGroupPermissions(Guid itemId, Guid folderId, AclEnum role)
        {
            return _lockerPermissionsService.ChangeGroupPermissions(itemId, folderId, role);
        }
    }
}
