/*
 * Code-behind for copy-link content that only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class CopyLinkContent
{
    public CopyLinkContent() => InitializeComponent();
}
