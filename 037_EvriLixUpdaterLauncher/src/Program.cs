/*
 * Maps command-line arguments to a service start, returning 0 on success, 1 without arguments, 2
 * for other commands.
 */
using System;

namespace EvriLix.UpdaterLauncher;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            return 1;
        }

        if (args[0].ToLowerInvariant() == "--start")
        {
            return StartUpdater();
        }

        return 2;
    }

    private static int StartUpdater()
    {
        try
        {
            Launcher.StartService();
            return 0;
        }
        catch (Exception e)
        {
            // Any failure's HResult becomes the exit code.
            return e.HResult;
        }
    }
}
