/*
 * Exposes the My Files and Shared With Me directory paths along with an asynchronous Initialize.
 */
namespace EvriLix.Shared.Contracts.FileSystem;

public interface ISpecialDirsHandler
{
    string MyFilesDir { get; }

    string SharedWithMeDir { get; }

    Task Initialize();
}
