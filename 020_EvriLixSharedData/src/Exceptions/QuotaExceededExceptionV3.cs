/*
 * Derives straight from Exception, so it carries no RalveRia error code.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class QuotaExceededExceptionV3 : Exception;
