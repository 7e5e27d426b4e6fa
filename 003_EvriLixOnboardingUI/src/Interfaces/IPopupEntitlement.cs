using System.Threading.Tasks;

namespace EvriLix.OnboardingUI.Interfaces
{
    /// <summary>
    /// Decides whether the current user gets an onboarding popup.
    /// </summary>
    public interface IPopupEntitlement
    {
        Task<bool> IsEntitled();
    }
}
