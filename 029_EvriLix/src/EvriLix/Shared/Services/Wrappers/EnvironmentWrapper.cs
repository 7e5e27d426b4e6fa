/*
 * Returns the current user's profile folder path and user name from System.Environment through an
 * interface.
 */
using EvriLix.Shared.Contracts.Wrappers;

namespace EvriLix.Shared.Services.Wrappers;

public class EnvironmentWrapper : IEnvironmentWrapper
{
    public string GetUserFolder()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    }

    public string GetUserName()
    {
        return Environment.UserName;
    }
}
