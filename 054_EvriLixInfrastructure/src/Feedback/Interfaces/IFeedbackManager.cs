/*
 * Submits user feedback, either a star rating or an NPS score, each with free text, reported as a
 * Result.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Infrastructure.Feedback.Interfaces
{
    public interface IFeedbackManager
    {
        Task<Result> SubmitFeedback(int starRating, string feedbackText);

        Task<Result> SubmitNps(int score, string feedbackText);
    }
}
