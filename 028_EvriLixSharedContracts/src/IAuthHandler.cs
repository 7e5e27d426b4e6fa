/*
 * Runs authentication as one awaitable call with no arguments or result.
 */
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IAuthHandler
{
    Task Authenticate();
}
