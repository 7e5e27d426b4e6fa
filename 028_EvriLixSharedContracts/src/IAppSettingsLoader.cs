/*
 * Initializes the application settings asynchronously through one awaitable call.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts
{
    public interface IAppSettingsLoader
    {
        Task InitializeSettings();
    }
}
