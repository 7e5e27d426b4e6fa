/*
 * Starts the background update check through one call with no result.
 */
namespace EvriLix.Shared.Contracts;

public interface IBackgroundUpdateChecker
{
    void InitializeCheck();
}
