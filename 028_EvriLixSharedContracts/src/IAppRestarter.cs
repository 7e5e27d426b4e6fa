/*
 * Requests an app restart with arguments, either normally or after an error.
 */
namespace EvriLix.Shared.Contracts;

public interface IAppRestarter
{
    void RequestRestart(params string[] args);

    void RequestRestartPostError(params string[] args);
}
