/*
 * Maps file extensions to named categories and totals file counts and byte sizes per category.
 * Category-to-extension lists come from the injected extension-categories service. GetFileCategory
 * fetches the lists once and returns the first category containing the extension.
 * GetFileAnalyticsSplitByCategory builds one entry per category with matches, then calls
 * GetFilesWithNoCategory, which fetches the lists again, to gather unmatched files under "other".
 */
using EvriLix.Analytics.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.SystemBase.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.Analytics
{
    [AppScope(Scope.Singleton, true, AppUsing.Data)]
    public class FileAnalyticsService : IFileAnalyticsService
    {
        private const string OtherCategoryName = "other";
        private readonly IExtensionsCategoriesService _extensionsCategoriesService;

        public FileAnalyticsService(IExtensionsCategoriesService extensionsCategoriesService)
        {
            _extensionsCategoriesService = extensionsCategoriesService;
        }

        public async Task<string> GetFileCategory(string extension)
        {
            Guard.NotEmpty(extension, nameof(extension));

            var fileExtensions = await _extensionsCategoriesService.GetExtensionCategories();

            if (fileExtensions == null)
            {
                return OtherCategoryName;
            }

            foreach (var category in fileExtensions)
            {
                // Category entries are stored without the dot, so the argument must carry one:
                // ".PDF" matches a "pdf" entry. If two categories list the same extension, the
                // first one enumerated wins.
                if (category.Value.Any(ext => extension.Equals($".{ext}", System.StringComparison.CurrentCultureIgnoreCase)))
                {
                    return category.Key;
                }
            }
            return OtherCategoryName;
        }

        public async Task<List<AnalyticsFileData>> GetFileAnalyticsSplitByCategory(List<AnalyticsFile> files)
        {
            Guard.NotEmpty(files, nameof(files));

            var fileExtensions = await _extensionsCategoriesService.GetExtensionCategories();

            // With no categories, every file lands in one "other" entry holding the total size and
            // count of all files.
            if (fileExtensions == null || fileExtensions.Count == 0)
            {
                return new List<AnalyticsFileData>
                {
                    new AnalyticsFileData(OtherCategoryName, GetFileSizeInBytes(files), files.Count),
                };
            }

            var analyticsFileData = new List<AnalyticsFileData>();

            foreach (var category in fileExtensions)
            {
                // This is not exclusive: a file whose extension appears in two categories is
                // counted and sized in both entries.
                var filesByCategory = files.Where(file => category.Value.Any(ext => file.Extension.EqualsIgnoringCase($".{ext}"))).ToList();

                if (filesByCategory.Count != 0)
                {
                    analyticsFileData.Add(new AnalyticsFileData(category.Key, GetFileSizeInBytes(filesByCategory), filesByCategory.Count));
                }
            }

            var filesWithNoCategory = await GetFilesWithNoCategory(files);

            // The "other" entry is only appended when at least one file matched no category.
            if (filesWithNoCategory.Count > 0)
            {
                analyticsFileData.Add(filesWithNoCategory);
            }

            return analyticsFileData;
        }

        private async Task<AnalyticsFileData> GetFilesWithNoCategory(IEnumerable<AnalyticsFile> files)
        {
            // Callers reach this only after checking that the fetched categories are non-null and
            // non-empty.
            var fileExtensions = await _extensionsCategoriesService.GetExtensionCategories();

            // Get all extensions which are available based on what categories exists
            var allExtensions = fileExtensions.Values.SelectMany(c => c);

            // Get all files in files collection which does not exist in all available categories
            var filesWithNoCategory = files.Where(file => allExtensions.All(ext => !file.Extension.EqualsIgnoringCase($".{ext}"))).ToList();

            return new AnalyticsFileData(OtherCategoryName, GetFileSizeInBytes(filesWithNoCategory), filesWithNoCategory.Count);
        }

        private ulong GetFileSizeInBytes(IEnumerable<AnalyticsFile> files)
        {
            // Sizes are summed as long and cast to ulong, so sizes of 100 and 250 give 350. LINQ's
            // long Sum is checked and throws OverflowException if the total exceeds long's range.
            return (ulong)files.Sum(item => (long)item.Size);
        }
    }
}
