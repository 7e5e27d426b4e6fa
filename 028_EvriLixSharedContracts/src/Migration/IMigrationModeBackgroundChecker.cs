/*
 * Starts a background check of the migration mode.
 */
namespace EvriLix.Shared.Contracts.Migration;

public interface IMigrationModeBackgroundChecker
{
    void Start();
}
