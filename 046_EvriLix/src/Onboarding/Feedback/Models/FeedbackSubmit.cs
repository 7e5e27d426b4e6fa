/*
 * The outcome of a feedback submission, whether it succeeded and the star rating, raised through
 * FeedbackFormViewModel.FeedbackSubmitted.
 */
namespace EvriLix.Onboarding.Feedback.Models
{
    public class FeedbackSubmit
    {
        public bool Success { get; set; }
        public int Rating { get; set; }

        public FeedbackSubmit(bool success, int rating)
        {
            Success = success;
            Rating = rating;
        }
    }
}
