/*
 * Exception for a failed update, reporting the target version and exit code.
 */
using System;

namespace EvriLix.Updater.Exceptions;

public class UpdateFailedException(string version, int exitCode)
    : Exception($"Update to version - {version}, failed with exit code - {exitCode}")
{
}
