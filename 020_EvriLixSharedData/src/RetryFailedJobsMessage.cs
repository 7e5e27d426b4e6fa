/*
 * Empty MediatR notification; subscribers react to the type only.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class RetryFailedJobsMessage : INotification { }
