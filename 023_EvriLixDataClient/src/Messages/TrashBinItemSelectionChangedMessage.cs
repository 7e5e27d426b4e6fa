/*
 * Settable selection summary for trash bin items: count, header texts, preformatted size and days
 * strings, item type and image.
 */
namespace EvriLix.Data.Client.Messages;

using System.Windows.Media;

using Data.FileIndex;

public class TrashBinItemSelectionChangedMessage
{
    public int SelectedItemsCount { get; set; }

    public string SelectionHeader { get; set; }

    public string SelectionSubHeader { get; set; }

    public string SizeAsString { get; set; }

    public string DaysRemaining { get; set; }

    public IndexItemType ItemType { get; set; }

    public ImageSource SelectionImage { get; set; }
}
