/*
 * The message reports the process exit code it was given, for example 1.
 */
namespace EvriLix.Shared.Data.Exceptions.Update;

public class InteractiveUpdateException(int exitCode)
    : Exception($"Interactive update exited with unexpected exit code: {exitCode}");
