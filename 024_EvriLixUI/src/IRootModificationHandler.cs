/*
 * Contract for a handler that recognizes its own windows, decides whether it accepts a file
 * aggregation result, and builds a window for one.
 */
using System.Threading.Tasks;
using System.Windows;
using EvriLix.Shared.Data;

namespace EvriLix.UI
{
    internal interface IRootModificationHandler
    {
        int OrderNo { get; }
        bool DoesWindowMatch(Window window);
        bool CanHandle(FileAggregationResult fileAggregationResult);
        Task<Window> GetWindow(FileAggregationResult fileAggregationResult);
    }
}
