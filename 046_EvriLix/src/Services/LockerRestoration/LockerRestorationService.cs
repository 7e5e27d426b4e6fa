using System.Threading.Tasks;
using EvriLix.Core.Topics.Restoration;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Lockers;
using EvriLix.Services.Communication;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LockerRestoration;

/// <summary>
/// Restores the config of the open locker (an OpenLockerMessage that asks for a restore and names no locker):
/// the tray rewrites it over the existing one, and the restore is reported to analytics.
/// </summary>
[AppScope(Scope.Singleton, true, AppUsing.MelranexApp)]
public class LockerRestorationService : ILockerRestorationService
{
  private readonly ICurrentContainer _currentContainer;
  private readonly CommunicationService _communicationService;
  private readonly IMessageDialogService _messageDialogService;
  private readonly IRestorationEventsService _restorationEventsService;

  public LockerRestorationService(
    ICurrentContainer currentContainer,
    CommunicationService communicationService,
    IMessageDialogService messageDialogService,
    IRestorationEventsService restorationEventsService)
  {
    _currentContainer = currentContainer;
    _communicationService = communicationService;
    _messageDialogService = messageDialogService;
    _restorationEventsService = restorationEventsService;
  }

  public async Task RestoreConfig()
  {
    Locker locker = _currentContainer.GetLocker();
    if (locker == null)
    {
      return;
    }

    var result = await _communicationService.RestoreLockerConfig(locker, locker.LockerId, true);
    if (!result.Success)
    {
      _messageDialogService.ShowErrorMessage(result.Error);
      return;
    }

    await _restorationEventsService.RestoreConfigExecuted();
  }
}
