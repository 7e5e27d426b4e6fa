/*
 * Carries a sort direction in a public field set by the constructor.
 */
using EvriLix.Data.Enums;

namespace EvriLix.FileExplorer.Messages
{
    public class SortingMessage
    {
        public SortDirection Direction;

        public SortingMessage(SortDirection direction)
        {
            Direction = direction;
        }
    }
}
