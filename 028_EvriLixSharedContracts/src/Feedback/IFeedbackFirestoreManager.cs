/*
 * Submits an NPS score with its feedback and returns a OneOf of Success or Error.
 */
using OneOf;
using OneOf.Types;

namespace EvriLix.Shared.Contracts.Feedback;

public interface IFeedbackFirestoreManager
{
    Task<OneOf<Success, Error>> SubmitNps(int score, string feedback);
}
