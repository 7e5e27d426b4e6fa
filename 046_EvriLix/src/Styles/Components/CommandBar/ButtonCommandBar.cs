/*
 * A Button for command bars that carries an icon, an image icon, a text label and a flag that
 * makes a left mouse press open the button's own context menu. The static constructor registers
 * the four dependency properties and ties the default style to this type, so a theme style keyed
 * by ButtonCommandBar supplies the template that presents them. The instance properties only read
 * and write those registered values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriLix.Styles.Components.CommandBar
{
    public class ButtonCommandBar : Button
    {
        public static DependencyProperty IconProperty;
        public static DependencyProperty ImageIconProperty;
        public static readonly DependencyProperty TextProperty;
        public static DependencyProperty IsContextButtonProperty;

        static ButtonCommandBar()
        {
            // Icon and ImageIcon are registered without metadata, so they default to null and
            // accept any object, such as a glyph or an image source.
            IconProperty = DependencyProperty.RegisterAttached("Icon", typeof(object), typeof(ButtonCommandBar));
            ImageIconProperty = DependencyProperty.RegisterAttached("ImageIcon", typeof(object), typeof(ButtonCommandBar));

            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ButtonCommandBar), new UIPropertyMetadata(null));
            // The default of false keeps an ordinary button from opening a context menu on a left
            // press unless this is set.
            IsContextButtonProperty = DependencyProperty.RegisterAttached("IsContextButton", typeof(bool), typeof(ButtonCommandBar), new UIPropertyMetadata(false));

            // WPF then looks up the default style by ButtonCommandBar's type, not by Button's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonCommandBar), new FrameworkPropertyMetadata(typeof(ButtonCommandBar)));
        }

        public ButtonCommandBar()
        {
        }

        public object Icon
        {
            get
            {
                return GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        public object ImageIcon
        {
            get
            {
                return GetValue(ImageIconProperty);
            }

            set
            {
                SetValue(ImageIconProperty, value);
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsContextButton
        {
            get
            {
                return (bool)GetValue(IsContextButtonProperty);
            }
            set
            {
                SetValue(IsContextButtonProperty, value);
            }
        }

        /// <summary>
        /// The menu opens only when IsContextButton is true, the pressed button is the left one and
        /// a ContextMenu is assigned. In any other case the event is left unhandled.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (IsContextButton && e.ChangedButton == MouseButton.Left)
            {
                Button ownerButton = this;

                if (ownerButton.ContextMenu is {} contextMenu)
                {
                    // Setting PlacementTarget makes the menu position itself relative to this
                    // button before it is shown.
                    contextMenu.PlacementTarget = ownerButton;
                    contextMenu.IsOpen = true;

                    // Marking the event handled stops it from routing further up the element tree
                    // once the menu has opened.
                    e.Handled = true;
                }
            }
        }
    }
}
