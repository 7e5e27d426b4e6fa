/*
 * A Button subclass with a colour choice, a corner radius, a spinner flag and a context-button
 * flag, all dependency properties for its style to read. Its only behaviour is in OnMouseDown:
 * when IsContextButton is true, a left press opens the button's own ContextMenu instead of waiting
 * for a right-click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriLix.Styles.Components.General
{
  public class ButtonExtended : Button
  {
    static ButtonExtended()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonExtended), new FrameworkPropertyMetadata(typeof(ButtonExtended)));
    }

    public ButtonColor Type
    {
      get { return (ButtonColor)GetValue(TypeProperty); }
      set { SetValue(TypeProperty, value); }
    }

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }

    public bool IsSpinnerActive
    {
      get { return (bool)GetValue(IsSpinnerActiveProperty); }
      set { SetValue(IsSpinnerActiveProperty, value); }
    }

    public bool IsContextButton
    {
      get { return (bool)GetValue(IsContextButtonProperty); }
      set { SetValue(IsContextButtonProperty, value); }
    }

    public static readonly DependencyProperty TypeProperty = DependencyProperty.RegisterAttached(
      "Type",
      typeof(ButtonColor),
      typeof(ButtonExtended),
      new UIPropertyMetadata(ButtonColor.Purple)
    );

    /// <summary>
    /// Registered without metadata, so the default is a CornerRadius of zero on every corner.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
      "CornerRadius",
      typeof(CornerRadius),
      typeof(ButtonExtended)
    );
    
    public static DependencyProperty IsSpinnerActiveProperty = DependencyProperty.RegisterAttached(
      "IsSpinnerActive",
      typeof(bool),
      typeof(ButtonExtended),
      new UIPropertyMetadata(false)
    );

    public static DependencyProperty IsContextButtonProperty = DependencyProperty.RegisterAttached(
      "IsContextButton",
      typeof(bool),
      typeof(ButtonExtended),
      new UIPropertyMetadata(false));

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      // A press with any other mouse button, or any press while IsContextButton is false, falls
      // through with nothing done here.
      if (IsContextButton && e.ChangedButton == MouseButton.Left)
      {
        Button button = this;
        ContextMenu contextMenu = button.ContextMenu;
        // With no menu attached, the press is left unhandled and routes on as usual.
        if (contextMenu == null)
          return;
        // Placement is set before opening so the menu appears relative to this button, and marking
        // the event handled stops it from routing further.
        contextMenu.PlacementTarget = button;
        contextMenu.IsOpen = true;
        e.Handled = true;
      }
    }

    /// <summary>
    /// Purple is the value a button uses until Type is set.
    /// </summary>
    public enum ButtonColor
    {
      Purple,
      Grey,
      Red,
    }
  }
}
