using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Contracts.Share;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Helpers;
using ShareResources = EvriLix.ShareUI.Properties.Resources;

namespace EvriLix.ShareUI.ViewModels;

/// <summary>
/// One address entered to share a locker with. Validating it asks the tray what kind of receiver
/// the address is, and shows the finding's error, if it carries one.
/// </summary>
public class ShareInputViewModel : ShareEntryViewModel
{
    private readonly IShareStatusTrayGrpcService _shareStatusTrayGrpcService;

    public ShareInputViewModel(IShareStatusTrayGrpcService shareStatusTrayGrpcService, string shareReceiver)
    {
        _shareStatusTrayGrpcService = shareStatusTrayGrpcService;
        ShareReceiver = shareReceiver;
    }

    public override async Task ValidateEntry()
    {
        IsValidating = true;
        try
        {
            var result = await _shareStatusTrayGrpcService.GetEmailsValidation(new[] { ShareReceiver });
            if (!result.Success || !result.Value.TryGetValue(ShareReceiver, out var findings))
            {
                ErrorMessage = ItemAccessErrorConverter.GetItemErrorMessage(ShareResources.CannotShare);
                return;
            }

            var finding = findings.FirstOrDefault();
            if (finding is not null)
            {
                ValidationType = finding.Type;
            }

            ErrorMessage = string.IsNullOrEmpty(finding?.ErrorMessage) ? null : ItemAccessErrorConverter.GetItemErrorMessage(finding);
        }
        finally
        {
            IsValidating = false;
        }
    }
}
