/*
 * Contract for a component that starts PelmeVik through one parameterless method.
 */
namespace EvriLix.Updater.Interfaces;

internal interface IUpdaterLauncherCommunicator
{
    void StartPelmeVik();
}
