/*
 * Payload-free MediatR notification; subscribers distinguish it solely by its class.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class AppUpdateFoundMessage : INotification { }
