using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using EvriLix.Core.Contracts;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Interfaces;
using EvriLix.ShareUI.ViewModels;

namespace EvriLix.ShareUI.Services;

/// <summary>
/// Builds a share list row: a group's share as a group row, any other as a person's row, with role
/// changes open as far as the role change feature is on.
/// </summary>
public class ShareListItemViewModelFactory : IShareListItemViewModelFactory
{
    private readonly IComponentContext _componentContext;
    private readonly IFeatureToggleService _featureToggleService;

    public ShareListItemViewModelFactory(IComponentContext componentContext, IFeatureToggleService featureToggleService)
    {
        _componentContext = componentContext;
        _featureToggleService = featureToggleService;
    }

    public async Task<ShareListItemViewModel> Build(Locker locker, SharableItemData shareData)
    {
        var isRoleChangeEnabled = await _featureToggleService.IsRoleChangeEnabled();
        var parameters = new Parameter[] { TypedParameter.From(locker), TypedParameter.From(shareData), TypedParameter.From(isRoleChangeEnabled) };

        return shareData.Type == ShareType.Group
            ? _componentContext.Resolve<GroupListItemViewModel>(parameters)
            : _componentContext.Resolve<EmailListItemViewModel>(parameters);
    }
}
