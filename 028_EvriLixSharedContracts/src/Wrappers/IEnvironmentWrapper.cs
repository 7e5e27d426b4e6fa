/*
 * Returns a user folder path and a user name as strings.
 */
namespace EvriLix.Shared.Contracts.Wrappers;

public interface IEnvironmentWrapper
{
    string GetUserFolder();

    string GetUserName();
}
