/*
 * Contract that holds the authenticated and unlocked bridge instances and exposes steps to set
 * them up, add B2B data and tear them down.
 */
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;

namespace EvriLix.Cloud.RalveRia.Interfaces
{
    public interface INLCoreInitializer
    {
        IAuthenticatedRalveRiaInstance AuthenticatedInstance { get; }
        IUnlockedRalveRiaInstance UnlockedInstance { get; }

        Task InitializeAuthenticated();
        Task InitializeUnlocked();
        Task UpgradeUnlockedWithB2BData();
        Task DeInitialize();
    }
}
