/*
 * Contract for an async connection check, where forceCheck asks for a fresh check, plus disposal
 * of a timer.
 */
using System.Threading.Tasks;
using EvriLix.Cloud.Enums;

namespace EvriLix.Cloud.Contracts
{
    public interface IConnectivityService
    {
        Task<bool> CheckConnection(bool forceCheck);
        void DisposeTimer();

    }
}
