/*
 * Defines a user control that shows a header title above caller-supplied content. The title, the
 * content padding and the content are dependency properties, so XAML can set or bind them. Because
 * the class names Content as its XAML content property, child elements written inside the control
 * are assigned to that property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EvriLix.UI
{
    /// <summary>
    /// A user control showing a header title above padded content.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public partial class CollapsibleInfoPanel : UserControl
    {
        public static readonly DependencyProperty HeaderTitleProperty =
            DependencyProperty.Register(nameof(HeaderTitle), typeof(string), typeof(CollapsibleInfoPanel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Default padding is 20 on the left and right, 0 on top and 12 at the bottom.
        /// </summary>
        public static readonly DependencyProperty ContentPaddingProperty =
            DependencyProperty.Register(nameof(ContentPadding), typeof(Thickness), typeof(CollapsibleInfoPanel), new PropertyMetadata(new Thickness(20, 0, 20, 12)));

        /// <summary>
        /// Hides the inherited UserControl.Content, so values set through this type go to a
        /// separate dependency property rather than the one inherited from UserControl.
        /// </summary>
        public static readonly new DependencyProperty ContentProperty =
            DependencyProperty.Register(nameof(Content), typeof(object), typeof(CollapsibleInfoPanel), new PropertyMetadata(null));

        public CollapsibleInfoPanel()
        {
            InitializeComponent();
        }

        public string HeaderTitle
        {
            get => (string)GetValue(HeaderTitleProperty);
            set => SetValue(HeaderTitleProperty, value);
        }

        public Thickness ContentPadding
        {
            get => (Thickness)GetValue(ContentPaddingProperty);
            set => SetValue(ContentPaddingProperty, value);
        }

        public new object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }
}
