/*
 * Empty MediatR notification whose type alone tells handlers what happened; it has no payload.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class AppUpdateFailedMessage : INotification { }
