/*
 * Payload-free MediatR notification; any registered handlers react when it is published.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages;

public class ConnectionLostMessage : INotification;
