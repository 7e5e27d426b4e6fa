/*
 * A MenuItem subclass that adds two text values, a Deselectable flag and left and right icon slots
 * as dependency properties. It has no behaviour beyond the wrappers, so how these values are shown
 * depends on the style for this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.General
{
  public class MenuItemExtended : MenuItem
  {
    /// <summary>
    /// The text and icon properties have no metadata, so each reads null until it is set.
    /// </summary>
    public static DependencyProperty TextHorizontalProperty = DependencyProperty.RegisterAttached("TextHorizontal", typeof(string), typeof(MenuItemExtended));

    public static DependencyProperty TextVerticalProperty = DependencyProperty.RegisterAttached("TextVertical", typeof(string), typeof(MenuItemExtended));

    /// <summary>
    /// Unlike the others, this defaults to true, so an item is Deselectable unless it is turned
    /// off.
    /// </summary>
    public static DependencyProperty DeselectableProperty = DependencyProperty.RegisterAttached("Deselectable", typeof(bool), typeof(MenuItemExtended), new PropertyMetadata(true));
    
    /// <summary>
    /// Typed as object, so any content, such as an element or an image source, can go in either
    /// icon slot.
    /// </summary>
    public static DependencyProperty IconLeftProperty = DependencyProperty.RegisterAttached("IconLeft", typeof(object), typeof(MenuItemExtended));

    public static DependencyProperty IconRightProperty = DependencyProperty.RegisterAttached("IconRight", typeof(object), typeof(MenuItemExtended));

    public string TextHorizontal
    {
      get { return (string)GetValue(TextHorizontalProperty); }
      set { SetValue(TextHorizontalProperty, value); }
    }

    public string TextVertical
    {
      get { return (string)GetValue(TextVerticalProperty); }
      set { SetValue(TextVerticalProperty, value); }
    }

    public bool Deselectable
    {
      get { return (bool)GetValue(DeselectableProperty); }
      set { SetValue(DeselectableProperty, value); }
    }
    
    public object IconLeft
    {
      get { return GetValue(IconLeftProperty); }
      set { SetValue(IconLeftProperty, value); }
    }

    public object IconRight
    {
      get { return GetValue(IconRightProperty); }
      set { SetValue(IconRightProperty, value); }
    }

    /// <summary>
    /// Redirects default style lookup to this type; the static fields above are initialised before
    /// this body runs.
    /// </summary>
    static MenuItemExtended()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemExtended), new FrameworkPropertyMetadata(typeof(MenuItemExtended)));
    }
  }
}
