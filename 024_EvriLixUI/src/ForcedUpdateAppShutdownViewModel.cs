/*
 * Backs the forced-update shutdown screen with two toolkit-generated commands: one starts the
 * interactive installer directly, and the other opens the download page in an external process.
 * Both catch every exception and pass it to the injected handler as a warning, so a failed launch
 * leaves the screen open instead of ending the app.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class ForcedUpdateAppShutdownViewModel
    : BaseViewModel
{
    private readonly IExceptionHandler<ForcedUpdateAppShutdownViewModel> _exceptionHandler;
    private readonly IInteractiveUpdateLauncher _interactiveUpdateLauncher;
    private readonly IProcessStartService _processStartService;

    public ForcedUpdateAppShutdownViewModel(
        IExceptionHandler<ForcedUpdateAppShutdownViewModel> exceptionHandler,
        IInteractiveUpdateLauncher interactiveUpdateLauncher,
        IProcessStartService processStartService)
    {
        _interactiveUpdateLauncher = interactiveUpdateLauncher;
        _processStartService = processStartService;
        _exceptionHandler = exceptionHandler;
    }

    [RelayCommand]
    private void StartUpdate()
    {
        try
        {
            // Runs the installer straight from this view model, whereas the update-required screen
            // only publishes a message and leaves the work to its handlers.
            _interactiveUpdateLauncher.LaunchInstaller();
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsWarning(exception, "Interactive update failed.");
        }
    }

    [RelayCommand]
    private void GoToWeb()
    {
        try
        {
            // On failure the user stays on this screen and can press the other command.
            _processStartService.StartProcess(uri: "https://vault.example/download/windows/");
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsWarning(exception, "Failed opening download app url.");
        }
    }
}
