/*
 * A popup-based view for the toast whose constructor only loads the markup from ToastView.xaml.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvriLix.Toast.ViewModels;

namespace EvriLix.Toast.Views {
  /// <summary>
  /// Interaction logic for ToastView.xaml
  /// </summary>
  public partial class ToastView : System.Windows.Controls.Primitives.Popup {
    public ToastView() {
      InitializeComponent();
    }
  }
}
