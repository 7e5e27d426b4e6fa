/*
 * RalveRia error fixed to the QuotaExceeded code, carrying only a message.
 */
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

public class QuotaExceededException(string message) : RalveRiaException(message, RalveRiaErrorCode.QuotaExceeded);
