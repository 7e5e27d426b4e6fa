/*
 * Contract of four asynchronous operations that initialize, reset or update NPS rules after a
 * submit or an ask-me-later.
 */
using System.Threading.Tasks;

namespace EvriLix.FeedbackUI.Interfaces.Nps
{
    public interface INpsRulesService
    {
        Task InitNpsRules();
        Task ResetNpsRules();
        Task SetNpsRulesOnSubmit();
        Task SetNpsRulesOnAskMeLater();
    }
}
