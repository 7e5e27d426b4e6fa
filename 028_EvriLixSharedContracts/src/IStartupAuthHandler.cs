/*
 * Declares a single asynchronous authentication step with no arguments.
 */
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IStartupAuthHandler
{
    Task Authenticate();
}
