/*
 * Stamps the type argument T onto the caller's options object as the exception source, then runs
 * the shared handling pipeline.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Exceptions;

internal class ExceptionHandler<T> : ExceptionHandler, IExceptionHandler<T>
{
    public ExceptionHandler(ISubHandler[] handlers, ILogger<ExceptionHandler> logger) : base(handlers, logger)
    {
    }

    public override void Handle(Exception exception, ExceptionHandlerOptions options)
    {
        options.ExceptionSourceType = typeof(T);
        base.Handle(exception, options);
    }
}
