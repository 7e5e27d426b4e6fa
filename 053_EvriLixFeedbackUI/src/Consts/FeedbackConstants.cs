/*
 * Holds shared numeric limits and a six-second delay: all integers are compile-time constants,
 * while the TimeSpan must be static readonly because C# cannot declare it const.
 */
using System;

namespace EvriLix.FeedbackUI.Consts
{
    public static class FeedbackConstants
    {
        public const int MAX_TEXT_LENGTH = 3000;
        public const int WARNING_TEXT_LENGTH = 2500;
        public const int HIGHEST_NEGATIVE_RATING = 3;

        public const int MINIMUM_LAUNCH_COUNT_FOR_BASIC_FEEDBACK = 3;
        public static readonly TimeSpan FeedbackFormThanksAutoCloseDelay = TimeSpan.FromSeconds(6);
    }
}
