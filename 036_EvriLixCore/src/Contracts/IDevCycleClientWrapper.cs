/*
 * Wraps a DevCycle server client. It reads a typed Variable for a key and a DevCycleUser, given a
 * default value, and disposes the client.
 */
using System.Threading.Tasks;
using DevCycle.SDK.Server.Common.Model;
using DevCycle.SDK.Server.Common.Model.Cloud;

namespace EvriLix.Core.Contracts {
    public interface IDevCycleClientWrapper {
        Task<Variable<T>> GetFeatureFlagValue<T>(
            string key,
            DevCycleUser user,
            T defaultValue
        );

        void DisposeClient();
    }
}
