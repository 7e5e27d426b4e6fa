/*
 * Records how long to wait before feedback is shown again, based on how the form was closed and
 * whether it opened automatically. SetNextShowTime chooses one of three calculators. Each one
 * writes a delay through IUserSettingsManager, and some also reset the close count or stamp the
 * last feedback time. Every calculator returns without writing anything while settings are not
 * loaded, so early calls are silently dropped.
 */
using System;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Data.Enums;
using EvriLix.FeedbackUI.Enums;
using EvriLix.FeedbackUI.Interfaces.Feedback;

namespace EvriLix.FeedbackUI.Services.Feedback
{
    public class BasicFeedbackNextDateHandler : IBasicFeedbackNextDateHandler
    {
        /// <summary>
        /// ONE_WEEK and TWO_WEEKS count days, while ONE_MONTH and SIX_MONTHS count months; the
        /// TimeInterval passed alongside each value sets the unit.
        /// </summary>
        private const int ONE_WEEK = 7;
        private const int ONE_MONTH = 1;
        private const int TWO_WEEKS = 14;
        private const int SIX_MONTHS = 6;

        private readonly IUserSettingsManager _userSettingsManager;

        public BasicFeedbackNextDateHandler(IUserSettingsManager userSettingsManager)
        {
            this._userSettingsManager = userSettingsManager;
        }

        public void SetNextShowTime(FeedbackCloseMethod closeMethod, bool isAutomatic)
        {
            // Cancelled never changes the schedule, Closed and Postponed change it only for
            // automatic openings, and Submitted changes it whatever isAutomatic is.
            switch (closeMethod)
            {
                case FeedbackCloseMethod.Cancelled:
                    return;
                case FeedbackCloseMethod.Closed:
                    if (!isAutomatic)
                    {
                        return;
                    }
                    this.CalculateClosedAutomatic();
                    break;
                case FeedbackCloseMethod.Postponed:
                    if (!isAutomatic)
                    {
                        return;
                    }
                    this.CalculatePostponed();
                    break;
                case FeedbackCloseMethod.Submitted:
                    this.CalculateSubmitted();
                    break;
                default:
                    // Any value outside the four named members, such as a cast integer, throws.
                    throw new ArgumentOutOfRangeException(nameof(closeMethod), closeMethod, null);
            }
        }

        private void CalculateClosedAutomatic()
        {
            if (!this._userSettingsManager.AreSettingsLoaded())
            {
                return;
            }

            // The close count is read here but never incremented. For example, a count of 0 gives
            // a 7-day delay, 1 gives 14 days, and 2 or more resets the count and gives six months.
            if (this._userSettingsManager.GetFeedbackClosedCount() < 1)
            {
                this._userSettingsManager.SetDelayFeedback(ONE_WEEK, TimeInterval.Day);
            }
            else if (this._userSettingsManager.GetFeedbackClosedCount() < 2)
            {
                this._userSettingsManager.SetDelayFeedback(TWO_WEEKS, TimeInterval.Day);
            }
            else
            {
                // The count is reset before the long delay, so a later read sees 0 and takes the
                // one-week branch.
                this._userSettingsManager.SetFeedbackClosedCount(0);
                this._userSettingsManager.SetDelayFeedback(SIX_MONTHS, TimeInterval.Month);
            }
        }

        private void CalculatePostponed()
        {
            if (!this._userSettingsManager.AreSettingsLoaded())
            {
                return;
            }

            this._userSettingsManager.SetDelayFeedback(ONE_MONTH, TimeInterval.Month);
        }

        private void CalculateSubmitted()
        {
            if (!this._userSettingsManager.AreSettingsLoaded())
            {
                return;
            }

            // A submit clears the close count, applies six months, and records the last feedback
            // time as local DateTime.Now.
            this._userSettingsManager.SetFeedbackClosedCount(0);
            this._userSettingsManager.SetDelayFeedback(SIX_MONTHS, TimeInterval.Month);
            this._userSettingsManager.SetLastFeedbackTime(DateTime.Now);
        }
    }
}
