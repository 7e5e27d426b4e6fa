/*
 * Contract for showing feedback forms either automatically or on a manual request.
 */
using System.Threading.Tasks;

namespace EvriLix.FeedbackUI.Interfaces
{
    public interface IFeedbackDisplayService
    {
        Task HandleAutomaticFeedbackForms();
        Task OpenBasicFeedbackManually();
    }
}
