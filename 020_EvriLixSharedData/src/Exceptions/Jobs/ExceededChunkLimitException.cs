/*
 * Parameterless exception that uses the base default message and carries no data.
 */
namespace EvriLix.Shared.Data.Exceptions.Jobs;

public class ExceededChunkLimitException : Exception;
