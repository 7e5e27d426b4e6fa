/*
 * Payload-free MediatR notification; subscribers respond solely to its publication.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class CloseApplicationMessage : INotification { }
