/*
 * Declares a single asynchronous login step with no inputs.
 */
namespace EvriLix.Shared.Contracts;

public interface ILoginChain
{
    Task Login();
}
