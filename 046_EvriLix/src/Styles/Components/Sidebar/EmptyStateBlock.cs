/*
 * A Control that carries a GroupingEnum value and a text for its default style to show. The static
 * constructor registers both properties and ties the default style to this type, and the Group and
 * Text properties read and write those registered values.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.Sidebar.LeftSideBar.Enums;

namespace EvriLix.Styles.Components.Sidebar
{
    public class EmptyStateBlock : Control
    {
        public static readonly DependencyProperty GroupProperty;
        public static DependencyProperty TextProperty;

        static EmptyStateBlock()
        {
            // Group defaults to GroupingEnum.None. Text is registered without metadata, so it
            // defaults to null.
            GroupProperty = DependencyProperty.RegisterAttached("Group", typeof(GroupingEnum), typeof(EmptyStateBlock), new UIPropertyMetadata(GroupingEnum.None));
            TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(EmptyStateBlock));

            // WPF then looks up the default style by EmptyStateBlock's type, not by Control's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EmptyStateBlock), new FrameworkPropertyMetadata(typeof(EmptyStateBlock)));
        }

        public GroupingEnum Group
        {
            get
            {
                // The cast always succeeds for a registered value, because the property is
                // registered with the GroupingEnum type and WPF rejects values of other types.
                return (GroupingEnum)GetValue(GroupProperty);
            }

            set
            {
                SetValue(GroupProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }
    }
}
