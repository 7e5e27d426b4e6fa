/*
 * Reacts to the end of the initialization chain by showing the What's New window at most once. A
 * failed initialization is ignored. Otherwise a persisted settings flag is checked and set, and
 * only then is the window shown through the main-thread scheduler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;

namespace EvriLix.UI.Workflow;

/// <summary>
/// WhatsNewShowHandler is responsible for showing the What's New dialog once,
/// after the app has been successfully unlocked/initialized.
/// </summary>
internal class WhatsNewShowHandler : INotificationHandler<InitChainFinishedMessage>
{
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IWindowShowingService _windowShowingService;
    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly IExceptionHandler<WhatsNewShowHandler> _exceptionHandler;

    public WhatsNewShowHandler(
        IAppSettingsRepository appSettingsRepository,
        IWindowShowingService windowShowingService,
        IMainThreadScheduler mainThreadScheduler,
        IExceptionHandler<WhatsNewShowHandler> exceptionHandler)
    {
        _appSettingsRepository = appSettingsRepository;
        _windowShowingService = windowShowingService;
        _mainThreadScheduler = mainThreadScheduler;
        _exceptionHandler = exceptionHandler;
    }

    public async Task Handle(InitChainFinishedMessage notification, CancellationToken cancellationToken)
    {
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

            // The flag is stored before the window is shown, so if showing fails the dialog is not
            // offered again on a later run.
            await _appSettingsRepository.SetWhatsNewShown();

            // Window creation is marshalled to the main thread, since WPF windows belong to the
            // thread that creates them.
            await _mainThreadScheduler.InvokeAsync(() =>
            {
                _windowShowingService.ShowWindow<WhatsNewDialogView, WhatsNewDialogViewModel>(
                    () => new WhatsNewDialogViewModel());
            });
        }
        catch (Exception e)
        {
            // Errors are logged as warnings and not rethrown, so the publisher of the notification
            // does not see them.
            _exceptionHandler.HandleAsWarning(
                e,
                "Showing What's New dialog after unlock failed.");
        }
    }
}
