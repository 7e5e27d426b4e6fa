/*
 * Code-behind for the copy-link view; it only loads its markup.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class CopyLinkView
{
    public CopyLinkView() => InitializeComponent();
}
