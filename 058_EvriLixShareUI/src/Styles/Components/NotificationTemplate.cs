/*
 * Declares a lookless content control for notifications, with icon, header, body and action slots,
 * whose appearance comes from a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriLix.ShareUI.Styles.Components
{
  public class NotificationTemplate : ContentControl
  {
    #region Dependency properties

    public static readonly DependencyProperty IconProperty;
    public ImageSource Icon
    {
      get => (ImageSource)GetValue(IconProperty);
      set => SetValue(IconProperty, value);
    }

    public static readonly DependencyProperty HeaderProperty;
    public UIElement Header
    {
      get => (UIElement)GetValue(HeaderProperty);
      set => SetValue(HeaderProperty, value);
    }

    public static readonly DependencyProperty BodyProperty;
    public UIElement Body
    {
      get => (UIElement)GetValue(BodyProperty);
      set => SetValue(BodyProperty, value);
    }

    public static readonly DependencyProperty ActionsProperty;
    public UIElement Actions
    {
      get => (UIElement)GetValue(ActionsProperty);
      set => SetValue(ActionsProperty, value);
    }
    #endregion

    /// <summary>
    /// Registers the four properties in the static constructor, before any instance exists, with no
    /// explicit defaults. Overriding DefaultStyleKey makes WPF apply the theme style keyed to
    /// NotificationTemplate instead of the one for ContentControl.
    /// </summary>
    static NotificationTemplate()
    {
      IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(NotificationTemplate));

      HeaderProperty = DependencyProperty.Register("Header", typeof(UIElement), typeof(NotificationTemplate));

      BodyProperty = DependencyProperty.Register("Body", typeof(UIElement), typeof(NotificationTemplate));

      ActionsProperty = DependencyProperty.Register("Actions", typeof(UIElement), typeof(NotificationTemplate));

      DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationTemplate), new FrameworkPropertyMetadata(typeof(NotificationTemplate)));
    }
  }
}
