/*
 * Declares one asynchronous Init step with no arguments or result.
 */
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IStartupChain
{
    Task Init();
}
