using System;

namespace EvriLix.FileExplorer
{
    public class ExplorerContentsChangedEventArgs : EventArgs
    {
        public int ItemsCount { get; }

        /// <summary>
        /// Defaults to 1, so callers that give no count report a single item.
        /// </summary>
        public ExplorerContentsChangedEventArgs(int itemsCount = 1)
        {
            ItemsCount = itemsCount;
        }
    }
}
