/*
 * Declares one call that initializes the toast manager.
 */
namespace EvriLix.Shared.Contracts;

public interface IWindowsToastManager
{
    void InitializeToastManager();
}
