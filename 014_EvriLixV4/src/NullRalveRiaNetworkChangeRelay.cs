/*
 * Network change relay whose Start does nothing.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.V4
{
    internal sealed class NullRalveRiaNetworkChangeRelay : IRalveRiaNetworkChangeRelay
    {
        public void Start()
        {
        }
    }
}
