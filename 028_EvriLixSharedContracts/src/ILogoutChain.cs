/*
 * Declares a single asynchronous logout step with no inputs.
 */
namespace EvriLix.Shared.Contracts;

public interface ILogoutChain
{
    Task Logout();
}
