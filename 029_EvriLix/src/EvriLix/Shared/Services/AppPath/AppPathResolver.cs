/*
 * Joins a caller's relative path onto one of three base folders held by AppPathHelper.
 * Path.Combine returns the second argument unchanged when it is rooted, so passing an absolute
 * path ignores the base.
 */
using System.IO;
using EvriLix.Shared.Contracts.AppPath;
using EvriLix.Shared.Core.Helpers;

namespace EvriLix.Shared.Services.AppPath;

public class AppPathResolver : IAppPathResolver
{
    public string GetPathRelativeToVersionFolder(string path)
    {
        var executableSubfolderPath = AppPathHelper.VERSION_PATH;
        return Path.Combine(executableSubfolderPath, path);
    }

    public string GetPathRelativeToExecutableLocation(string path)
    {
        var executableSubfolderPath = AppPathHelper.EXECUTABLE_PATH;
        return Path.Combine(executableSubfolderPath, path);
    }

    public string GetPathRelativeToWrapperPath(string path)
    {
        var executableSubfolderPath = AppPathHelper.WRAPPER_PATH;
        return Path.Combine(executableSubfolderPath, path);
    }
}
