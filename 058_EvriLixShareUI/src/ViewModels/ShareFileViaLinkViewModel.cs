using System;
using System.Threading.Tasks;
using System.Windows;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Models;
using EvriLix.ShareUI.Models;
using EvriLix.UICommon.Interfaces;
using EvriLix.UICommon.ViewModels.Modals;
using DialogResult = System.Windows.Forms.DialogResult;
using ShareResources = EvriLix.ShareUI.Properties.Resources;

namespace EvriLix.ShareUI.ViewModels;

/// <summary>
/// The dialog that shares one file through a link: it shows the link the explorer handed in, or the
/// one the tray already generated, or has the tray generate one; the link and its security code
/// can be copied, and the link deleted.
/// </summary>
public class ShareFileViaLinkViewModel : ModalDialogScreen
{
    private readonly IShareCreateTrayGrpcService _shareCreateTrayGrpcService;
    private readonly IShareFileViaLinkEventsService _shareFileViaLinkEventsService;
    private readonly ILockerDialogService _lockerDialogService;
    private readonly LockerFileIdentifier _lockerFileId;
    private ShareFileViaLinkData _shareViaLinkData;
    private bool _isBusy;
    private string _statusText;

    public ShareFileViaLinkViewModel(IShareCreateTrayGrpcService shareCreateTrayGrpcService,
                                     IShareFileViaLinkEventsService shareFileViaLinkEventsService,
                                     ILockerDialogService lockerDialogService,
                                     IDialogService dialogService,
                                     LockerFileIdentifier lockerFileId,
                                     ShareFileViaLinkData shareViaLinkData) : base(dialogService)
    {
        _shareCreateTrayGrpcService = shareCreateTrayGrpcService;
        _shareFileViaLinkEventsService = shareFileViaLinkEventsService;
        _lockerDialogService = lockerDialogService;
        _lockerFileId = lockerFileId;
        _shareViaLinkData = shareViaLinkData;
        DisplayName = ShareResources.ShareViaLink;
    }

    public override DialogType DialogType => DialogType.ShareViaLink;

    public ShareFileViaLinkData ShareViaLinkData
    {
        get => _shareViaLinkData;
        private set
        {
            Set(ref _shareViaLinkData, value);
            NotifyOfPropertyChange(nameof(IsLinkGenerated));
        }
    }

    public bool IsLinkGenerated => ShareViaLinkData is not null;

    public bool IsBusy { get => _isBusy; private set => Set(ref _isBusy, value); }

    public string StatusText { get => _statusText; private set => Set(ref _statusText, value); }

    protected override async Task OnInitializeAsync(System.Threading.CancellationToken cancellationToken)
    {
        await base.OnInitializeAsync(cancellationToken);
        _shareFileViaLinkEventsService.SendManageShareCopyScreen();

        if (ShareViaLinkData is not null)
        {
            return;
        }

        IsBusy = true;
        StatusText = ShareResources.LoadingLink;
        var result = await _shareCreateTrayGrpcService.TryFetchFileGeneratedLink(_lockerFileId.LockerId, _lockerFileId.FileId);
        ShareViaLinkData = result.Success ? result.Value : null;
        StatusText = null;
        IsBusy = false;
    }

    public async Task GenerateLink()
    {
        IsBusy = true;
        StatusText = ShareResources.GeneratingLink;
        var result = await _shareCreateTrayGrpcService.ShareFileViaLink(_lockerFileId.LockerId, _lockerFileId.FileId);
        ShareViaLinkData = result.Success ? result.Value : null;
        StatusText = result.Success ? null : ShareResources.FailedToGenerateLink;
        IsBusy = false;
    }

    public void CopyLink()
    {
        Clipboard.SetText(ShareViaLinkData.Url);
        _shareFileViaLinkEventsService.SendCopyLink();
    }

    public void CopySecurityCode()
    {
        Clipboard.SetText(ShareViaLinkData.SecurityCode);
        _shareFileViaLinkEventsService.SendCopySecurityCode();
    }

    public async Task DeleteLink()
    {
        var link = ShareViaLinkData;
        await Close(DialogResult.None);
        await _lockerDialogService.ShowShareFileViaLinkDeleteScreen(_lockerFileId.FileId, link);
    }

    public async Task Done()
    {
        _shareFileViaLinkEventsService.SendManageShareCopyScreenDone();
        await Close(DialogResult.OK);
    }
}
