/*
 * A masked text box that adds a watermark string, an optional select-all on double-click, and a
 * byte-array value that is copied into the text. It also moves the caret to the start the first
 * time the selection changes after the box gains keyboard focus, but only when a mask is set.
 * _justGotFocus acts as a one-shot signal between the focus handler and the selection handler.
 */
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace EvriLix.Styles.Components.General
{
  public class TextBoxExtended : MaskedTextBox
  {
    /// <summary>
    /// Set on each keyboard focus, and cleared by the next selection change that finds a mask.
    /// </summary>
    private bool _justGotFocus;

    public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(TextBoxExtended), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty AlwaysSelectAllProperty = DependencyProperty.RegisterAttached("AlwaysSelectAll", typeof(bool), typeof(TextBoxExtended), new UIPropertyMetadata(false));

    /// <summary>
    /// Changes flow one way: setting TextSecured rewrites Text, but editing Text never updates
    /// TextSecured.
    /// </summary>
    public static DependencyProperty TextSecuredProperty = DependencyProperty.Register("TextSecured", typeof(byte[]), typeof(TextBoxExtended), new PropertyMetadata(null, OnSecureTextPropertyChanged));

    public string Watermark
    {
      get { return (string)GetValue(WatermarkProperty); }
      set { SetValue(WatermarkProperty, value); }
    }

    public bool AlwaysSelectAll
    {
      get { return (bool)GetValue(AlwaysSelectAllProperty); }
      set { SetValue(AlwaysSelectAllProperty, value); }
    }

    public byte[] TextSecured
    {
      get { return (byte[])GetValue(TextSecuredProperty); }
      set { SetValue(TextSecuredProperty, value); }
    }

    /// <summary>
    /// The box shows the secured value as its text (UTF-8); a null value empties it.
    /// </summary>
    private static void OnSecureTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is TextBoxExtended textBox)
        textBox.Text = e.NewValue is byte[] bytes ? Encoding.UTF8.GetString(bytes) : string.Empty;
    }

    static TextBoxExtended()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxExtended), new FrameworkPropertyMetadata(typeof(TextBoxExtended)));
    }

    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      base.OnMouseDoubleClick(e);
      // The base handler runs first, then the whole text is selected wherever the double-click
      // landed.
      if (!AlwaysSelectAll)
        return;
      SelectAll();
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      base.OnGotKeyboardFocus(e);
      _justGotFocus = true;
    }

    protected override void OnSelectionChanged(RoutedEventArgs e)
    {
      base.OnSelectionChanged(e);
      // With no mask, the flag stays set and the caret is left where it is.
      if (!_justGotFocus || string.IsNullOrWhiteSpace(Mask))
        return;
      _justGotFocus = false;
      // Typing into a masked box then starts at its first position rather than wherever focus
      // placed the caret.
      CaretIndex = 0;
    }
  }
}
