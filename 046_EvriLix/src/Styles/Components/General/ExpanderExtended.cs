/*
 * An Expander with two string properties, Title and Description, for its default style to show.
 * The static constructor registers both properties and ties the default style to this type, and
 * the instance properties read and write those values.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Styles.Components.General
{
    public class ExpanderExtended : Expander
    {
        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty DescriptionProperty;

        static ExpanderExtended()
        {
            // Both properties default to an empty string, so reading Title or Description on an
            // instance where they were never set returns "" rather than null.
            TitleProperty = DependencyProperty.RegisterAttached("Title", typeof(string), typeof(ExpanderExtended), new UIPropertyMetadata(string.Empty));
            DescriptionProperty = DependencyProperty.RegisterAttached("Description", typeof(string), typeof(ExpanderExtended), new UIPropertyMetadata(string.Empty));

            // WPF then looks up the default style by ExpanderExtended's type, not by Expander's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpanderExtended), new FrameworkPropertyMetadata(typeof(ExpanderExtended)));
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
    }
}
