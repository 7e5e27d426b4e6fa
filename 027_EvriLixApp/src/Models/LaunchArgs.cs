/*
 * Holds the startup argument array and an observable of argument arrays; both are required.
 */
namespace EvriLix.App.Models;

internal class LaunchArgs
{
    public required string[] StartupArgs { get; init; }
    public required IObservable<string[]> ArgsObservable { get; init; }
}
