/*
 * RalveRia error fixed to the OperationCancelled code, carrying only a message.
 */
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

public class RalveRiaOperationCanceledException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.OperationCancelled);
