/*
 * Code-behind for a blocked-delete row control that only loads its markup.
 */
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class BlockedDeleteRowView : UserControl
{
    public BlockedDeleteRowView() => InitializeComponent();
}
