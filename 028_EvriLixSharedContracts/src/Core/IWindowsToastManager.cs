/*
 * Declares the setup of Windows toast notification handling.
 */
namespace EvriLix.Shared.Contracts.Core;

public interface IWindowsToastManager
{
    void InitializeToastManager();
}
