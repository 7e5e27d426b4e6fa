/*
 * Exposes a bindable flag for showing the rating banner, with an asynchronous Init.
 */
using System.Threading.Tasks;
using R3;

namespace EvriLix.UI.Feedback;

public interface IFeedbackTrigger
{
    IReadOnlyBindableReactiveProperty<bool> ShowRatingBanner { get; }

    Task Init();
}
