/*
 * Submits a rating and a comment, both strings, asynchronously.
 */
namespace EvriLix.Shared.Contracts.Feedback;

public interface IFeedbackCommentFirestoreManager
{
    Task Submit(string rating, string comment);
}
