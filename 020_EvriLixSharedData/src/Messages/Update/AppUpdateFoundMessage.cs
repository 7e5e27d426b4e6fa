/*
 * MediatR notification with no payload; receiving it is the whole signal.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update;

public class AppUpdateFoundMessage : INotification { }
