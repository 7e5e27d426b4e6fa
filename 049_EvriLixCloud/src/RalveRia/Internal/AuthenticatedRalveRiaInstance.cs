/*
 * Wraps the shared native interface once an account session exists, exposing the token, quota and
 * remote-status calls, each routed through the base class's WrapException. GetInstance gives the
 * factory the raw interface, which it needs to build the unlocked stage.
 */
using System.Collections.Generic;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Internal.Abstract;

namespace EvriLix.Cloud.RalveRia.Internal
{
    internal class AuthenticatedRalveRiaInstance : RalveRiaInstanceBase, IAuthenticatedRalveRiaInstance
    {
        public AuthenticatedRalveRiaInstance(RalveriaInterface instance) : base(instance)
        {
        }

        public RalveriaInterface GetInstance() => InterfaceInstance;

        public ErrorInfo UpdateToken(string token) => WrapException(() => InterfaceInstance.UpdateToken(token));

        public UserQuotas GetUserQuotas() => WrapException(() => InterfaceInstance.GetUserQuotas());

        public LockersRemoteResList AreLockersRemote(List<string> lockerUuid) => WrapException(() => InterfaceInstance.AreLockersRemote(lockerUuid));
    }
}
