/*
 * Sends an exception to handling at a chosen severity. It uses either ExceptionHandlerOptions or
 * one of the per-level shortcuts from debug to critical, each with an optional message.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Shared.Contracts.Exceptions;

public interface IExceptionHandler
{
    public void Handle(Exception exception, ExceptionHandlerOptions options);

    public void HandleAsDebug(Exception exception, string? message = null);

    public void HandleAsInfo(Exception exception, string? message = null);

    public void HandleAsWarning(Exception exception, string? message = null);

    public void HandleAsError(Exception exception, string? message = null);

    public void HandleAsCritical(Exception exception, string? message = null);
}
