/*
 * Contract for switching the basic feedback flow to its busy, thanks or thanks-support state.
 */
using System.Threading.Tasks;

namespace EvriLix.FeedbackUI.Interfaces.Feedback
{
    public interface IBasicFeedbackNavigator
    {
        Task ChangeToBusy();
        Task ChangeToThanks();
        Task ChangeToThanksSupport();
    }
}
