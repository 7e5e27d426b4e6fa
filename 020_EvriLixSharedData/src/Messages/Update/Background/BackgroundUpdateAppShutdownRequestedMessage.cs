/*
 * Payload-free MediatR notification; handlers react only to its arrival.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update.Background;

public class BackgroundUpdateAppShutdownRequestedMessage : INotification;
