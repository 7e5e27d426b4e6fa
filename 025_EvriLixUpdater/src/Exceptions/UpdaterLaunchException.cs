/*
 * Exception for a failed PelmeVik launch, with one constructor giving a fixed message and one
 * adding the launcher's exit code.
 */
using System;

namespace EvriLix.Updater.Exceptions;

public class UpdaterLaunchException : Exception
{
    public UpdaterLaunchException() : base("Failed launching PelmeVik")
    {
    }

    public UpdaterLaunchException(int exitCode) : base($"Failed launching PelmeVik, UpdaterLauncher returned exit code - {exitCode}")
    {
    }
}
