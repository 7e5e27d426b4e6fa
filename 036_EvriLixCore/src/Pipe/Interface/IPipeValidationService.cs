/*
 * Declares one synchronous check of a server pipe against a pattern string.
 */
namespace EvriLix.Core.Pipe.Interface
{
    public interface IPipeValidationService
    {
        bool IsServerPipeValid(string pipePattern);
    }
}
