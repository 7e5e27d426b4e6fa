using System;
using System.IO;

namespace EvriLix.Shared.Core.Helpers;

/// <summary>
/// The folders the running program lives in: each version is installed in its own folder (the entry assembly's),
/// under the wrapper's folder that holds the launching EvriLix.exe.
/// </summary>
public static class AppPathHelper
{
    public static readonly string VERSION_PATH = AppContext.BaseDirectory;

    public static readonly string EXECUTABLE_PATH =
        Path.GetDirectoryName(Environment.ProcessPath) ?? AppContext.BaseDirectory;

    public static readonly string WRAPPER_PATH =
        Directory.GetParent(Path.TrimEndingDirectorySeparator(VERSION_PATH))?.FullName ?? VERSION_PATH;
}
