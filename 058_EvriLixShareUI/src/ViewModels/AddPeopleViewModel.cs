using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Helpers;
using EvriLix.UICommon.Interfaces;
using EvriLix.UICommon.ViewModels.Modals;
using DialogResult = System.Windows.Forms.DialogResult;
using ShareResources = EvriLix.ShareUI.Properties.Resources;

namespace EvriLix.ShareUI.ViewModels;

/// <summary>
/// The dialog that shares a locker with the addresses entered, under one role. Each address is
/// validated as it is added; sharing goes to the tray, and the locker's share list is refreshed
/// once it is done.
/// </summary>
public class AddPeopleViewModel : ModalDialogScreen
{
    private readonly IShareCreateTrayGrpcService _shareCreateTrayGrpcService;
    private readonly ILockerShareEventsService _lockerShareEventsService;
    private readonly IEventAggregator _eventAggregator;
    private readonly Func<string, ShareInputViewModel> _shareInputFactory;
    private readonly Locker _locker;
    private string _newEntry = string.Empty;
    private AclEnum _permission = AclEnum.viewer;
    private bool _isBusy;
    private string _errorMessage;

    public AddPeopleViewModel(IShareCreateTrayGrpcService shareCreateTrayGrpcService,
                              ILockerShareEventsService lockerShareEventsService,
                              IEventAggregator eventAggregator,
                              IDialogService dialogService,
                              Func<string, ShareInputViewModel> shareInputFactory,
                              Locker locker) : base(dialogService)
    {
        _shareCreateTrayGrpcService = shareCreateTrayGrpcService;
        _lockerShareEventsService = lockerShareEventsService;
        _eventAggregator = eventAggregator;
        _shareInputFactory = shareInputFactory;
        _locker = locker;
        DisplayName = ShareResources.InvitePeople;
    }

    public override DialogType DialogType => DialogType.AddPeopleToShare;

    public BindableCollection<ShareEntryViewModel> Entries { get; } = new BindableCollection<ShareEntryViewModel>();

    public string NewEntry { get => _newEntry; set => Set(ref _newEntry, value); }

    public AclEnum Permission { get => _permission; set => Set(ref _permission, value); }

    public bool IsBusy { get => _isBusy; private set => Set(ref _isBusy, value); }

    public string ErrorMessage { get => _errorMessage; private set => Set(ref _errorMessage, value); }

    public async Task AddEntry()
    {
        var receiver = NewEntry?.Trim();
        if (string.IsNullOrEmpty(receiver) || Entries.Any(e => e.ShareReceiver.EqualsIgnoringCase(receiver)))
        {
            return;
        }

        var entry = _shareInputFactory(receiver);
        Entries.Add(entry);
        NewEntry = string.Empty;
        await entry.ValidateEntry();
        await _lockerShareEventsService.SendValidationResult(entry.ValidationType);
    }

    public async Task RemoveEntry(ShareEntryViewModel entry)
    {
        Entries.Remove(entry);
        await _lockerShareEventsService.DeleteNewEmail(entry.ValidationType);
    }

    /// <summary>
    /// Addresses whose validation left an error that is not a warning are not sent.
    /// </summary>
    public async Task Share()
    {
        var recipients = Entries.Where(e => e.ErrorMessage is null || e.ErrorMessage.IsWarning).Select(e => e.ShareReceiver).ToArray();
        if (recipients.Length == 0)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await _lockerShareEventsService.CreateAttempt(_locker);
            var result = await _shareCreateTrayGrpcService.ShareItem(_locker.LockerId, recipients, Permission);
            if (!result.Success)
            {
                await _lockerShareEventsService.CreateAppFail(_locker);
                ErrorMessage = ItemAccessErrorConverter.GetItemErrorMessage(ShareResources.CannotShare).Text;
                return;
            }

            await _lockerShareEventsService.CreateSuccess(_locker, Permission);
            await _eventAggregator.PublishOnUIThreadAsync(new LockerItemUpdatedMessage(_locker.LockerId));
            await Close(DialogResult.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public Task Cancel() => Close(DialogResult.Cancel);
}
