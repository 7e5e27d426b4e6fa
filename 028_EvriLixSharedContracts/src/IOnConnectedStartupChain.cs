/*
 * Contract for one asynchronous initialization step; callers can await the returned task to know
 * when it completes.
 */
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IOnConnectedStartupChain
{
    Task Init();
}
