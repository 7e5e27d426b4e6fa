/*
 * Asynchronous one-step initialization contract for an application module.
 */
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Modules
{
    public interface IModuleInitializer
    {
        Task Initialize();
    }
}
