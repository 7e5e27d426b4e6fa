/*
 * Backs a forced-update screen with two commands, which the RelayCommand attribute generates as
 * StartUpdateCommand and GoToWebCommand. One launches the interactive installer; the other opens
 * the download page through the process start service. A failure in either is reported as a
 * warning through the exception handler instead of propagating to the UI.
 */
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.Input;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.UI.Core;

namespace EvriLix.UI.ForcedUpdate.ViewModels;

public partial class ForcedUpdateAppShutdownViewModel : BaseViewModel
{
    private readonly IInteractiveUpdateLauncher _interactiveUpdateLauncher;
    private readonly IProcessStartService _processStartService;
    private readonly IExceptionHandler<ForcedUpdateAppShutdownViewModel> _exceptionHandler;

    public ForcedUpdateAppShutdownViewModel(
        IExceptionHandler<ForcedUpdateAppShutdownViewModel> exceptionHandler, 
        IInteractiveUpdateLauncher interactiveUpdateLauncher, IProcessStartService processStartService)
    {
        _interactiveUpdateLauncher = interactiveUpdateLauncher;
        _processStartService = processStartService;
        _exceptionHandler = exceptionHandler;
    }

    /// <summary>
    /// Runs synchronously, and any exception from the launcher is caught, so invoking the command
    /// never throws into the binding.
    /// </summary>
    [RelayCommand]
    private void StartUpdate()
    {
        try
        {
            _interactiveUpdateLauncher.LaunchInstaller();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Interactive update failed.");
        }
    }

    [RelayCommand]
    private void GoToWeb()
    {
        try
        {
            _processStartService.StartProcess("https://vendor.example/download/windows/");
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsWarning(exception, "Failed opening download app url.");
        }
    }
}
