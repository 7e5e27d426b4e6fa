/*
 * Adds or removes a folder as a default scope rule of the Windows Search system index through COM,
 * committing each change with SaveAll. Every failure is only logged as a warning.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Com;
using Windows.Win32.System.Search;

namespace EvriLix.CloudFilter;

/// <summary>
/// Adds a sync root folder to, or removes it from, the Windows Search indexer scope.
/// Uses the documented ISearchCrawlScopeManager API.
/// </summary>
internal static class WindowsSearchIndexer
{
    private const string SYSTEM_INDEX_CATALOG = "SystemIndex";
    private const uint FF_INDEXCOMPLEXURLS = 1;

    /// <summary>
    /// Passed to Type.GetTypeFromCLSID to create the search manager COM object.
    /// </summary>
    private static readonly Guid CSearchManagerClsid = new("7D096C5F-AC08-4F1F-BEB7-5C22C517CE39");

    public static void AddFolder(string folderPath, ILogger logger)
    {
        try
        {
            var crawlScopeManager = GetCrawlScopeManager();
            var folderUrl = ToFileUrl(folderPath);

            unsafe
            {
                // Pinning keeps the string in place while its pointer is handed to the COM call.
                fixed (char* pFolderUrl = folderUrl)
                {
                    // The rule is passed as an include rule with the FF_INDEXCOMPLEXURLS flag.
                    crawlScopeManager.AddDefaultScopeRule(new PCWSTR(pFolderUrl), true, FF_INDEXCOMPLEXURLS);
                }
            }

            // Without SaveAll the rule change would not be committed to the catalog.
            crawlScopeManager.SaveAll();

            logger.LogInformation("Added sync root folder to Windows Search indexer scope");
        }
        catch (Exception ex)
        {
            // Non-critical: indexer may be disabled or unavailable
            logger.LogWarning(ex, "Failed to add sync root folder to Windows Search indexer scope");
        }
    }

    public static void RemoveFolder(string folderPath, ILogger logger)
    {
        try
        {
            var crawlScopeManager = GetCrawlScopeManager();
            var folderUrl = ToFileUrl(folderPath);

            unsafe
            {
                fixed (char* pFolderUrl = folderUrl)
                {
                    crawlScopeManager.RemoveDefaultScopeRule(new PCWSTR(pFolderUrl));
                }
            }

            crawlScopeManager.SaveAll();

            logger.LogInformation("Removed sync root folder from Windows Search indexer scope");
        }
        catch (Exception ex)
        {
            // A failed removal is logged just like a failed add, and the caller never sees an
            // exception.
            logger.LogWarning(ex, "Failed to remove sync root folder from Windows Search indexer scope");
        }
    }

    private static string ToFileUrl(string path)
    {
        return $"file:///{path}";
    }

    private static unsafe ISearchCrawlScopeManager GetCrawlScopeManager()
    {
        // A missing registration becomes a COMException, which the callers catch and log.
        var searchManagerType = Type.GetTypeFromCLSID(CSearchManagerClsid)
            ?? throw new COMException("CSearchManager CLSID not registered");
        var searchManager = (ISearchManager)Activator.CreateInstance(searchManagerType)!;

        fixed (char* pCatalog = SYSTEM_INDEX_CATALOG)
        {
            // The catalog name pointer is used only during this call, while the string is pinned.
            var catalog = searchManager.GetCatalog(new PCWSTR(pCatalog));
            return catalog.GetCrawlScopeManager();
        }
    }
}
