/*
 * Asynchronous contract that maps a file extension to a category name and groups a list of
 * analytics files into per-category data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;

namespace EvriLix.Analytics.Interfaces
{
    public interface IFileAnalyticsService
    {
        Task<string> GetFileCategory(string extension);
        Task<List<AnalyticsFileData>> GetFileAnalyticsSplitByCategory(List<AnalyticsFile> files);
    }
}
