/*
 * Payload-free MediatR notification; its arrival is the whole signal.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages;

public class ShowMainWindowMessage : INotification;
