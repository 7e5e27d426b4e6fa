/*
 * Starts the Explorer error badge service through one call with no result.
 */
namespace EvriLix.Shared.Contracts;

public interface IExplorerErrorBadgeService
{
    void Start();
}
