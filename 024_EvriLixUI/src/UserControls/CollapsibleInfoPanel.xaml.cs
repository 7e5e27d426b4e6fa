/*
 * A WPF user control that exposes three dependency properties for its XAML to bind to: a header
 * string, a padding Thickness for the body, and an arbitrary content object. The ContentProperty
 * attribute makes elements written inside the control's tag in XAML be assigned to Content. The
 * constructor only loads the XAML markup.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EvriLix.UI.UserControls;

[SuppressMessage("Performance", "CA1812: Unused internal parameters.")]
[ContentProperty(nameof(Content))]
public partial class CollapsibleInfoPanel : UserControl
{
    #region DependencyProperty

    /// <summary>
    /// Defaults to an empty string rather than null, so bindings to the header never receive null
    /// unless a caller sets it.
    /// </summary>
    public static readonly DependencyProperty HeaderTitleProperty =
        DependencyProperty.Register(nameof(HeaderTitle), typeof(string), typeof(CollapsibleInfoPanel),
            new PropertyMetadata(string.Empty));

    public string HeaderTitle
    {
        get => (string)GetValue(HeaderTitleProperty);
        set => SetValue(HeaderTitleProperty, value);
    }

    /// <summary>
    /// The default padding is 20 left and right, 0 on top and 12 at the bottom.
    /// </summary>
    public static readonly DependencyProperty ContentPaddingProperty =
        DependencyProperty.Register(nameof(ContentPadding), typeof(Thickness), typeof(CollapsibleInfoPanel),
            new PropertyMetadata(new Thickness(20, 0, 20, 12)));

    public Thickness ContentPadding
    {
        get => (Thickness)GetValue(ContentPaddingProperty);
        set => SetValue(ContentPaddingProperty, value);
    }

    /// <summary>
    /// Registered on this class with a null default, so the body stays empty until a caller sets
    /// it.
    /// </summary>
    public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register(nameof(Content), typeof(object), typeof(CollapsibleInfoPanel),
            new PropertyMetadata(null));

    public object Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    #endregion

    public CollapsibleInfoPanel()
    {
        InitializeComponent();
    }
}
