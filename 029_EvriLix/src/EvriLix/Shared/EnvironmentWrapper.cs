/*
 * Reads the current user's profile folder path and account name from System.Environment and
 * returns them through IEnvironmentWrapper.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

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
