/*
 * Maintains the NPS schedule held behind INpsManagementGrpcService, which is a next-show time in
 * Unix milliseconds and a close count. Seeding and submitting push the time to the quarter after
 * the upcoming one, and a reset moves it only to the upcoming quarter. Each of these three also
 * sets the count to 0. Create calls appear in InitNpsRules and where the close count read back is
 * null, and every other write is an update.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Contracts.Feedback;
using EvriLix.Core.Extensions;
using EvriLix.Core.Wrappers.Interface;
using EvriLix.FeedbackUI.Interfaces.Nps;

namespace EvriLix.FeedbackUI.Services.Nps
{
    public class NpsRulesService : INpsRulesService
    {
        private const int ONE_WEEK_IN_DAYS = 7;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly INpsManagementGrpcService _npsManagementGrpcService;

        public NpsRulesService(IDateTimeProvider dateTimeProvider, INpsManagementGrpcService npsManagementGrpcService)
        {
            _dateTimeProvider = dateTimeProvider;
            _npsManagementGrpcService = npsManagementGrpcService;
        }

        public async Task InitNpsRules()
        {
            var upcomingQuarter = _dateTimeProvider.UtcNow.GetQuarterAfterUpcoming();
            var upcomingQuarterInMilliseconds = upcomingQuarter.ToUnixTimeInMilliseconds();

            await _npsManagementGrpcService.CreateNextNpsTime(upcomingQuarterInMilliseconds);
            await _npsManagementGrpcService.CreateNpsCloseCount(0);
        }

        public async Task ResetNpsRules()
        {
            await UpdateNpsDateToNextQuarter();
            await _npsManagementGrpcService.UpdateNpsCloseCount(0);
        }

        public async Task SetNpsRulesOnSubmit()
        {
            var upcomingQuarter = _dateTimeProvider.UtcNow.GetQuarterAfterUpcoming();
            var upcomingQuarterInMilliseconds = upcomingQuarter.ToUnixTimeInMilliseconds();

            await _npsManagementGrpcService.UpdateNextNpsTime(upcomingQuarterInMilliseconds);
            await _npsManagementGrpcService.UpdateNpsCloseCount(0);
        }

        public async Task SetNpsRulesOnAskMeLater()
        {
            var npsCloseCount = await _npsManagementGrpcService.GetNpsCloseCount();

            // This is the second postponement. The first one stored a count of 1, so this call
            // resets the schedule to the upcoming quarter with a count of 0.
            if (npsCloseCount == 1)
            {
                await ResetNpsRules();
                return;
            }

            var nextNpsTimeDelayedByWeek = _dateTimeProvider.UtcNow.AddDays(ONE_WEEK_IN_DAYS);

            var currentQuarterNextMonth = _dateTimeProvider.UtcNow.GetCurrentQuarter().AddMonths(1);
            // If a week's delay would land on or after one month past GetCurrentQuarter, the time
            // moves to the upcoming quarter instead and the close count is left unchanged.
            if (currentQuarterNextMonth <= nextNpsTimeDelayedByWeek)
            {
                await UpdateNpsDateToNextQuarter();
                return;
            }

            var nextNpsTimeDelayedByWeekInMilliseconds = nextNpsTimeDelayedByWeek.ToUnixTimeInMilliseconds();

            // A null count means none is stored, so one is created. Otherwise the count is
            // overwritten with 1, and that includes a count of 0.
            if (npsCloseCount is null)
            {
                await _npsManagementGrpcService.CreateNpsCloseCount(1);
                await _npsManagementGrpcService.UpdateNextNpsTime(nextNpsTimeDelayedByWeekInMilliseconds);
                return;
            }

            await _npsManagementGrpcService.UpdateNpsCloseCount(1);
            await _npsManagementGrpcService.UpdateNextNpsTime(nextNpsTimeDelayedByWeekInMilliseconds);
        }

        /// <summary>
        /// Used by ResetNpsRules and by the postponement path, and it writes only the time, never
        /// the count.
        /// </summary>
        private async Task UpdateNpsDateToNextQuarter()
        {
            var upcomingQuarter = _dateTimeProvider.UtcNow.GetUpcomingQuarter();
            var upcomingQuarterInMilliseconds = upcomingQuarter.ToUnixTimeInMilliseconds();
            await _npsManagementGrpcService.UpdateNextNpsTime(upcomingQuarterInMilliseconds);
        }
    }
}
