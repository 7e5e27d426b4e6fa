/*
 * Exposes two local directory paths and an asynchronous Initialize step.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface ISpecialDirsHandler
{
    LocalPath MyFilesDir { get; }

    LocalPath SharedWithMeDir { get; }

    Task Initialize();
}
