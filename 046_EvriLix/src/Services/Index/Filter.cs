/*
 * Holds a folder path, search text and a flag for search mode.
 */
namespace EvriLix.Services.Index {
    public class Filter {
        public string FolderPath { get; set; }

        public string SearchCriteria { get; set; }

        public bool IsSearchMode { get; set; }
    }
}
