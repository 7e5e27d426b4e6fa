/*
 * Contract for handlers, ranked by OrderNo, that say whether they match a window or file
 * aggregation result and supply a window for it.
 */
using System.Threading.Tasks;
using System.Windows;
using EvriLix.Shared.Data;

namespace EvriLix.UI.Contracts;

internal interface IRootModificationHandler
{
    int OrderNo { get; }

    bool DoesWindowMatch(Window window);

    bool CanHandle(FileAggregationResult fileAggregationResult);

    Task<Window> GetWindow(FileAggregationResult fileAggregationResult);
}
