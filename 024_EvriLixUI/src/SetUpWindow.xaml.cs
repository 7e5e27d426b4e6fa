using System.CodeDom.Compiler;
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Runtime.ConstrainedExecution;

namespace EvriLix.UI;

public partial class SetUpWindow: Window
{
    /// <summary>
    /// Code-behind only loads the XAML; setup logic lives in SetUpWindowViewModel.
    /// </summary>
    public SetUpWindow()
    {
        InitializeComponent();
    }
}
