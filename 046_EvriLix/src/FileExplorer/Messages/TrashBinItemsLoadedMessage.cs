/*
 * Message carrying a batch of loaded trash bin items and a flag for whether all items are loaded.
 */
using EvriLix.TrashBinUI.ViewModels;

namespace EvriLix.FileExplorer.Messages;

public class TrashBinItemsLoadedMessage
{
    public TrashBinItemViewModel[] Items { get; set; }
        
    public bool AllLoaded { get; set; }
}
