using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvriLix.UI.Core;

public partial class InfiniteLoader : UserControl
{
    public InfiniteLoader()
    {
        InitializeComponent();
        // The animation starts on Loaded, once the bar and its container have a size.
        Loaded += AnimateProgressBar;
    }
}
