/*
 * A Button subclass that holds four extra values, a file status, a view type, an error string and
 * a folder flag, as dependency properties. It has no logic of its own, so any visual effect comes
 * from a style reading these values. Each CLR property is a thin wrapper over GetValue and
 * SetValue, so bindings, styles and code all share one store.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.Core.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Styles.Components.Cloud
{
  public class FileSyncButton : Button
  {
    /// <summary>
    /// Registered as attached, yet read here through the instance wrapper; a button with nothing
    /// set reports Upload.
    /// </summary>
    public static readonly DependencyProperty TypeProperty = DependencyProperty.RegisterAttached(
      "Type",
      typeof(FileStatusEnum) ,
      typeof(FileSyncButton),
      new UIPropertyMetadata(FileStatusEnum.Upload));

    /// <summary>
    /// Defaults to the zero value of ViewEnum when unset.
    /// </summary>
    public static readonly DependencyProperty ViewTypeProperty = DependencyProperty.RegisterAttached(
      "ViewType",
      typeof(ViewEnum),
      typeof(FileSyncButton),
      new UIPropertyMetadata(default(ViewEnum)));

    public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register(
      "Error",
      typeof(string),
      typeof(FileSyncButton),
      new UIPropertyMetadata(null));

    public static readonly DependencyProperty IsFolderProperty = DependencyProperty.Register(
      "IsFolder", 
      typeof(bool),
      typeof(FileSyncButton), 
      new UIPropertyMetadata(false));

    /// <summary>
    /// Points the default style key at this type, so WPF applies the theme style for FileSyncButton
    /// instead of the plain Button style.
    /// </summary>
    static FileSyncButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(FileSyncButton), new FrameworkPropertyMetadata(typeof(FileSyncButton)));
    }

    public FileStatusEnum Type
    {
      get { return (FileStatusEnum)GetValue(TypeProperty); }
      set { SetValue(TypeProperty, value); }
    }

    public ViewEnum ViewType
    {
      get { return (ViewEnum)GetValue(ViewTypeProperty); }
      set { SetValue(ViewTypeProperty, value); }
    }

    public string Error
    {
      get { return (string)GetValue(ErrorProperty); }
      set { SetValue(ErrorProperty, value); }
    }

    public bool IsFolder
    {
      get { return (bool)GetValue(IsFolderProperty); }
      set { SetValue(IsFolderProperty, value); }
    }
  }
}
