namespace EvriLix.Onboarding.Feedback.Enums
{
    /// <summary>
    /// How a feedback form was left; the form raises it through FormClose and its owner decides what follows.
    /// </summary>
    public enum FeedbackFormAction
    {
        Continue,
        Cancel,
        Postpone
    }
}
