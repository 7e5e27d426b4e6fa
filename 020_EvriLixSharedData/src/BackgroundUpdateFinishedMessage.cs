/*
 * MediatR notification with no members; handlers match on the type alone.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class BackgroundUpdateFinishedMessage : INotification { }
