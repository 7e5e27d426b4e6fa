using System.Threading.Tasks;

namespace EvriLix.OnboardingUI.Interfaces
{
    public interface IWindowWaitingService
    {
        Task WaitForWindowActive();
    }
}
