/*
 * Carries a single count in a public field that the constructor sets.
 */
namespace EvriLix.Sidebar.Messages
{
    public class SearchFoundItemsChangedMessage
    {
        public int FoundItemsCount;

        public SearchFoundItemsChangedMessage(int foundItemsCount)
        {
            FoundItemsCount = foundItemsCount;
        }
    }
}
