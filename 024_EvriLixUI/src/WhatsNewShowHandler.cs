/*
 * Shows the What's New dialog once, after the init chain reports success. It checks a persisted
 * flag, sets that flag, then creates the window on the main thread. Any exception is reported as a
 * warning instead of being passed back to the MediatR publisher.
 */
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

internal class WhatsNewShowHandler : INotificationHandler<InitChainFinishedMessage>
{
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IWindowShowingService _windowShowingService;
    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly IExceptionHandler<WhatsNewShowHandler> _exceptionHandler;
    private readonly IProcessStartService _processStartService;
    public WhatsNewShowHandler(
        IAppSettingsRepository appSettingsRepository,
        IWindowShowingService windowShowingService,
        IMainThreadScheduler mainThreadScheduler,
        IProcessStartService processStartService,
        IExceptionHandler<WhatsNewShowHandler> exceptionHandler
    )
    {
        _appSettingsRepository = appSettingsRepository;
        _windowShowingService = windowShowingService;
        _mainThreadScheduler = mainThreadScheduler;
        _processStartService = processStartService;
        _exceptionHandler = exceptionHandler;
    }
    public async Task Handle(
        InitChainFinishedMessage notification,
        CancellationToken cancellationToken
    )
    {
        // A failed initialization shows nothing and leaves the flag unset, so a later successful
        // run can still show the dialog.
        if (!notification.IsSuccessful)
        {
            return;
        }
        try
        {
            if (_appSettingsRepository.IsWhatsNewShown())
            {
                return;
            }
            // The flag is saved before the dialog is shown, so if showing fails the dialog is not
            // tried again on a later run.
            await _appSettingsRepository.SetWhatsNewShown();
            // Window creation runs through the main thread scheduler, and each showing builds a
            // new view model with the process start service.
            await _mainThreadScheduler.InvokeAsync(() =>
                _windowShowingService.ShowWindow<WhatsNewDialogView, WhatsNewDialogViewModel>(
                    () => new WhatsNewDialogViewModel(_processStartService)
                )
            );
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsWarning(
                exception,
                "Showing What's New dialog after unlock failed."
            );
        }
    }
}
