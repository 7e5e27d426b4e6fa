/*
 * Declares a single synchronous Restart call with no arguments or result.
 */
namespace EvriLix.Shared.Contracts;

public interface ISystemRestartService
{
    void Restart();
}
