/*
 * Contract for one step of exception handling, given the exception and its computed options.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Exceptions;

internal interface ISubHandler
{
    void Handle(Exception exception, ExceptionHandlerOptions options);
}
