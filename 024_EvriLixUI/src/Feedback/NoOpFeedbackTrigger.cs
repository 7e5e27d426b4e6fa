/*
 * Does nothing on Init and exposes a banner flag that stays false.
 */
using R3;

namespace EvriLix.UI.Feedback;

internal sealed class NoOpFeedbackTrigger : IFeedbackTrigger
{
    public Task Init() => Task.CompletedTask;

    public IReadOnlyBindableReactiveProperty<bool> ShowRatingBanner { get; } = new BindableReactiveProperty<bool>();
}
