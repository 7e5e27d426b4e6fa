/*
 * Payload-free notification; handlers react only to its arrival.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages;

public class CloseApplicationMessage : INotification;
