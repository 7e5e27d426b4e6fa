/*
 * Field-less MediatR notification; publishing it simply invokes the handlers for this type.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class BackgroundUpdateSystemRebootRequestedMessage : INotification { }
