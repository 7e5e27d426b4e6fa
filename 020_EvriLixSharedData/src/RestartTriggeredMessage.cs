/*
 * MediatR notification without fields; the publication itself is the whole message.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class RestartTriggeredMessage : INotification { }
