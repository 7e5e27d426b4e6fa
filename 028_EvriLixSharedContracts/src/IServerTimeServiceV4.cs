/*
 * Reports through a method call whether time is in sync with the server.
 */
namespace EvriLix.Shared.Contracts;

public interface IServerTimeServiceV4
{
    bool IsTimeInSyncWithTheServer();
}
