using System.Windows;

// ReSharper disable once CheckNamespace

namespace EvriLix.Services.OnboardingService.Contracts
{
    public interface IOnboardingMessageService
    {
        void CheckViewMessages(FrameworkElement view, bool isRequestedSecondTime = false);
    }
}
