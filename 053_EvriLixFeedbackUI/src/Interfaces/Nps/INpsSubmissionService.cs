/*
 * Contract for asynchronously submitting an integer score together with free-text feedback.
 */
using System.Threading.Tasks;

namespace EvriLix.FeedbackUI.Interfaces.Nps
{
    public interface INpsSubmissionService
    {
        Task SubmitFeedback(int score, string feedback);
    }
}
