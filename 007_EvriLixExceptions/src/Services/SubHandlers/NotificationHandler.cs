/*
 * Sub-handler that returns immediately unless ShowNotification is set, which the options builder
 * does only for Error.
 */
using System;
using EvriLix.Exceptions.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Exceptions.Services.SubHandlers;

internal class NotificationHandler : ISubHandler
{
    public void Handle(Exception exception, ExceptionHandlerOptions options)
    {
        if (!options.ShowNotification)
            return;
    }
}
