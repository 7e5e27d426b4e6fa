/*
 * Small message types for search and explorer actions: a paste trigger with no data, the current
 * search text, a flag for entering or leaving search mode, and an optional locker path that
 * defaults to null.
 */
namespace EvriLix.FileExplorer.Messages
{
    public class InitiatePasteMessage
    {
    }

    public class SearchCriteriaMessage
    {
        public string SearchCriteria { get; set; }

        public SearchCriteriaMessage(string searchCriteria)
        {
            SearchCriteria = searchCriteria;
        }
    }

    public class SearchModeChangedMessage
    {
        public SearchModeChangedMessage(bool isSearchMode)
        {
            IsSearchMode = isSearchMode;
        }

        public bool IsSearchMode { get; set; }
    }

    public class ShowInExplorerMessage
    {
        public readonly string LockerPath;

        public ShowInExplorerMessage(string lockerPath = null)
        {
            LockerPath = lockerPath;
        }
    }
}
