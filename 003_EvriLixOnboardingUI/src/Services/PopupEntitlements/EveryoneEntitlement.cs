/*
 * An entitlement check that grants every caller, completing synchronously with true.
 */
using System.Threading.Tasks;
using EvriLix.OnboardingUI.Interfaces;

namespace EvriLix.OnboardingUI.Services.PopupEntitlements {
    public class EveryoneEntitlement : IPopupEntitlement {
        public Task<bool> IsEntitled() {
            return Task.FromResult(true);
        }
    }
}
