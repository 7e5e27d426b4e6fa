using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.AppUpdateUI.Interfaces.ForceUpdate;
using EvriLix.AppUpdateUI.Messages;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Data.Update.Models;
using EvriLix.ForceUpdate.Messages;

namespace EvriLix.AppUpdateUI.Services.ForceUpdate
{
    /// <summary>
    /// The app's side of a forced update: the tray activates it and steers its screens over IPC;
    /// once activated it stays active for the rest of the run.
    /// </summary>
    public class ForceUpdateActivatonService : IForceUpdateActivatonService, IForceUpdateClientGrpcService,
        IGrpcService<IForceUpdateClientGrpcService>
    {
        private readonly IEventAggregator _eventAggregator;
        private bool _isForceUpdateActive;

        public ForceUpdateActivatonService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public bool TryActivateForceUpdate()
        {
            if (!_isForceUpdateActive)
            {
                return true;
            }

            _eventAggregator.PublishOnUIThread(new ActivateForceUpdateScreen());
            return false;
        }

        public Task ActivateForceUpdateScreen()
        {
            _isForceUpdateActive = true;
            return _eventAggregator.PublishOnUIThreadAsync(new ActivateForceUpdateScreen());
        }

        public Task NavigateForceUpdateScreen(ForceUpdateInformation updateInformation)
        {
            return _eventAggregator.PublishOnUIThreadAsync(new ActivateForceUpdateScreenMessage(updateInformation.Screen));
        }
    }
}
