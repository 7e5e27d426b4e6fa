/*
 * Contract over a logged-in bridge instance: it can refresh the token, read quotas and ask which
 * locker ids are remote.
 */
using System.Collections.Generic;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Contracts
{
    public interface IAuthenticatedRalveRiaInstance
    {
        ErrorInfo UpdateToken(string token);
        UserQuotas GetUserQuotas();
        /// <summary>
        /// Locker ids go in as strings, not Guids.
        /// </summary>
        LockersRemoteResList AreLockersRemote(List<string> lockerUuid);
    }
}
