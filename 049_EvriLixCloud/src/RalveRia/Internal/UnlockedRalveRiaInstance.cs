using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;

namespace EvriLix.Cloud.RalveRia.Internal
{
    /// <summary>
    /// Marks an interface that has at least one identity added.
    /// </summary>
    internal class UnlockedRalveRiaInstance : AuthenticatedRalveRiaInstance, IUnlockedRalveRiaInstance
    {
        public UnlockedRalveRiaInstance(RalveriaInterface instance) : base(instance)
        {
        }
    }
}
