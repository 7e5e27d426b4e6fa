/*
 * Payload-free notification whose type alone tells handlers what happened.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.Update;

public class NoUpdatesFoundMessage : INotification { }
