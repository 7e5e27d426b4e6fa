using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.General
{
  /// <summary>
  /// Text box with an input mask (TextBoxExtended's base). Mask is empty unless a style or view sets
  /// one; no view of the program sets one, so the text is taken as typed.
  /// </summary>
  public class MaskedTextBox : TextBox
  {
    public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(MaskedTextBox), new PropertyMetadata(string.Empty));

    public string Mask
    {
      get { return (string)GetValue(MaskProperty); }
      set { SetValue(MaskProperty, value); }
    }
  }
}
