using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

/// <summary>
/// The view model of the account tab's quota panel (UserQuotaInfoView); UiModule holds one for the whole app.
/// The quota is read again each time the account tab refreshes the subscription.
/// </summary>
public partial class UserQuotaInfoViewModel : BaseViewModel, INotificationHandler<UserSubscriptionUpdatedMessage>
{
    private readonly IQuotaProvider _quotaProvider;
    private readonly IExceptionHandler<UserQuotaInfoViewModel> _exceptionHandler;

    [ObservableProperty]
    private string _usageText = string.Empty;

    [ObservableProperty]
    private string _usedPercentageText = string.Empty;

    [ObservableProperty]
    private double _usedFraction;

    public UserQuotaInfoViewModel(IQuotaProvider quotaProvider, IExceptionHandler<UserQuotaInfoViewModel> exceptionHandler)
    {
        _quotaProvider = quotaProvider;
        _exceptionHandler = exceptionHandler;
    }

    public async Task Handle(UserSubscriptionUpdatedMessage notification, CancellationToken cancellationToken)
    {
        try
        {
            UserQuota quota = await _quotaProvider.GetQuota(cancellationToken);
            UsageText = $"{((ulong)quota.Used).CloudQuotaFormatBytes()} / {((ulong)quota.Limit).CloudQuotaFormatBytes()}";
            UsedFraction = quota.UsedFraction;
            UsedPercentageText = string.Format(Translations.UserQuotaPercentageLabel, Math.Round(quota.UsedFraction * 100));
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed to get the user quota.");
        }
    }
}
