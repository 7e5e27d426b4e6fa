/*
 * Contract that builds bridge instances in stages. CreateWithAccountSession turns a token and
 * three backend environment types into an authenticated instance. AddIdentity needs that instance
 * plus a user id, key id and key pair, and returns an unlocked instance. AddB2BIdentity then takes
 * an unlocked instance and returns another. The types therefore fix the order: account session,
 * identity, then B2B. Token update, user data reset and shutdown work without an instance
 * argument.
 */
using System;
using System.Threading.Tasks;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Contracts
{
    public interface INLCoreInstanceFactory
    {
        Task<IAuthenticatedRalveRiaInstance> CreateWithAccountSession(
            string token,
            BackendEnvironmentType cloudStorageEnvType,
            BackendEnvironmentType vaultsApiEnvType,
            BackendEnvironmentType webEnvType);

        Task<IUnlockedRalveRiaInstance> AddIdentity(IAuthenticatedRalveRiaInstance authenticatedInstance,
            Guid userUuid,
            Guid identityKeyId,
            byte[] publicKey,
            byte[] privateKey);
        Task<IUnlockedRalveRiaInstance> AddB2BIdentity(IUnlockedRalveRiaInstance unlockedRalveRiaInstance, Data.B2BUserData b2bData);

        Task UpdateApiToken(string token);

        Task ResetUserData();

        void ShutdownRalveRia();
    }
}
