using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Update.Enums;
using EvriLix.ForceUpdate.Messages;
using EvriLix.ForceUpdate.ViewModels;

namespace EvriLix.AppUpdateUI.ViewModels.ForceUpdate
{
    /// <summary>
    /// The shell's forced-update overlay: it starts on the update-required screen and shows the
    /// screen that each ActivateForceUpdateScreenMessage names.
    /// </summary>
    public class ForceUpdateContainerViewModel : Conductor<ForceUpdateBaseViewModel>, IHandle<ActivateForceUpdateScreenMessage>
    {
        private readonly ForceUpdateAppViewModel _forceUpdateAppViewModel;
        private readonly ForceUpdatingViewModel _forceUpdatingViewModel;
        private readonly SuccessfulForceUpdateViewModel _successfulForceUpdateViewModel;
        private readonly ForceUpdateRestartToUpdateViewModel _forceUpdateRestartToUpdateViewModel;
        private readonly ForceUpdateRestartDeviceViewModel _forceUpdateRestartDeviceViewModel;

        public ForceUpdateContainerViewModel(ForceUpdateAppViewModel forceUpdateAppViewModel,
            ForceUpdatingViewModel forceUpdatingViewModel,
            SuccessfulForceUpdateViewModel successfulForceUpdateViewModel,
            ForceUpdateRestartToUpdateViewModel forceUpdateRestartToUpdateViewModel,
            ForceUpdateRestartDeviceViewModel forceUpdateRestartDeviceViewModel)
        {
            _forceUpdateAppViewModel = forceUpdateAppViewModel;
            _forceUpdatingViewModel = forceUpdatingViewModel;
            _successfulForceUpdateViewModel = successfulForceUpdateViewModel;
            _forceUpdateRestartToUpdateViewModel = forceUpdateRestartToUpdateViewModel;
            _forceUpdateRestartDeviceViewModel = forceUpdateRestartDeviceViewModel;
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            if (ActiveItem == null)
            {
                await ActivateItemAsync(_forceUpdateAppViewModel, cancellationToken);
            }
        }

        /// <summary>
        /// A failed update goes back to the update-required screen, from which the check can run
        /// again.
        /// </summary>
        public Task HandleAsync(ActivateForceUpdateScreenMessage message, CancellationToken cancellationToken)
        {
            switch (message.ScreenToActivate)
            {
                case ForceUpdateScreen.Updating:
                    return ActivateItemAsync(_forceUpdatingViewModel, cancellationToken);
                case ForceUpdateScreen.RestartApp:
                    return ActivateItemAsync(_successfulForceUpdateViewModel, cancellationToken);
                case ForceUpdateScreen.RestartAndUpdate:
                    _forceUpdateRestartToUpdateViewModel.UpdateInfo = message.UpdateInfo;
                    return ActivateItemAsync(_forceUpdateRestartToUpdateViewModel, cancellationToken);
                case ForceUpdateScreen.RestartDevice:
                    return ActivateItemAsync(_forceUpdateRestartDeviceViewModel, cancellationToken);
                default:
                    return ActivateItemAsync(_forceUpdateAppViewModel, cancellationToken);
            }
        }
    }
}
