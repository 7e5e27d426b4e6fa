/*
 * MediatR notification without data; handlers act on its receipt alone.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class ClearFinishedJobsMessage : INotification { }
