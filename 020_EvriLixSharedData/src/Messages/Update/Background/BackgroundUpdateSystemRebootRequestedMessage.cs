/*
 * MediatR notification with no data; receiving it is the whole signal.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update.Background;

public class BackgroundUpdateSystemRebootRequestedMessage : INotification;
