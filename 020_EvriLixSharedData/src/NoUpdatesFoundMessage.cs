/*
 * Data-less MediatR notification; the type alone signals handlers.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class NoUpdatesFoundMessage : INotification { }
