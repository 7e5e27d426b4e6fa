using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Languages;

namespace EvriLix.OnboardingUI.ViewModels.Loading
{
    /// <summary>
    /// The screen shown while the app locks, logs out, sets up or updates the login info, or when the keys
    /// can't be retrieved: each Show call sets its text and asks the shell to activate it.
    /// </summary>
    public class LoadingViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;
        private string _text;

        public LoadingViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public string Text { get => _text; private set => Set(ref _text, value); }

        public Task ShowLockingInProgress() => Show(Properties.Resources.LockingInProgress);

        public Task ShowLoggingOutProgress() => Show(Properties.Resources.LoggingOutInProgress);

        public Task ShowSettingUpApp() => Show(Properties.Resources.SettingUpApp);

        public Task ShowUpdatingLoginInfo() => Show(Properties.Resources.UpdatingLoginInfo);

        public Task ShowFailedToRetrieveKeys() => Show(Strings.CanNotRetrieveKeys);

        private Task Show(string text)
        {
            Text = text;
            return _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }
    }
}
