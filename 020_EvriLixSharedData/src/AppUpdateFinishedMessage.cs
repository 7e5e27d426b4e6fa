/*
 * MediatR notification without fields; publishing it only triggers handlers registered for this
 * type.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class AppUpdateFinishedMessage : INotification { }
