/*
 * MediatR notification carrying the arguments to use for a restart.
 */
using System;
using MediatR;

namespace EvriLix.Shared.Data.Messages;

public class RestartRequestedMessage : INotification
{
    /// <summary>
    /// Starts as an empty array, so an unset message carries no arguments.
    /// </summary>
    public string[] Args { get; set; } = Array.Empty<string>();
}
