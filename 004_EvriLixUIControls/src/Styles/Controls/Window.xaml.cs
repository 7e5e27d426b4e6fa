/*
 * Provides a dialog window whose look comes from a default style keyed to its type, and which
 * opens centred on its owner. It exposes an icon, title bar visibility and title alignment as
 * bindable properties for that style to use. Escape closes the dialog during the preview key-up
 * pass. Activation and deactivation are copied onto the owner's IsActivated flag when the owner
 * implements IShell, so that flag follows the dialog's focus state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using EvriLix.UIControls.Interfaces;

namespace EvriLix.UIControls.Styles.Controls
{
    public class LockerDialogWindow : Window
    {
        public static readonly DependencyProperty WindowImageSourceProperty = DependencyProperty.Register("WindowImageSource", typeof(ImageSource), typeof(LockerDialogWindow), new PropertyMetadata());
        /// <summary>
        /// Defaults to Visible, so the title bar shows unless a caller or style hides it.
        /// </summary>
        public static readonly DependencyProperty TitleBarVisibilitySourceProperty = DependencyProperty.Register("TitleBarVisibility", typeof(Visibility), typeof(LockerDialogWindow), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty TitleAlignmentSourceProperty = DependencyProperty.Register("TitleAlignment", typeof(HorizontalAlignment), typeof(LockerDialogWindow), new PropertyMetadata(HorizontalAlignment.Left));

        static LockerDialogWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LockerDialogWindow), new FrameworkPropertyMetadata(typeof(LockerDialogWindow)));
        }

        public LockerDialogWindow()
        {
            // Set in the constructor so it is already in place before the window is first shown.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public ImageSource WindowImageSource
        {
            get => (ImageSource)GetValue(WindowImageSourceProperty);
            set => SetValue(WindowImageSourceProperty, value);
        }

        public Visibility TitleBarVisibility
        {
            get => (Visibility)GetValue(TitleBarVisibilitySourceProperty);
            set => SetValue(TitleBarVisibilitySourceProperty, value);
        }

        public HorizontalAlignment TitleAlignment
        {
            get => (HorizontalAlignment)GetValue(TitleAlignmentSourceProperty);
            set => SetValue(TitleAlignmentSourceProperty, value);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // The preview pass reaches the window before any focused child, so Escape closes the
            // dialog regardless of which element has focus. Marking it handled stops further
            // handlers from also acting on that key-up.
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // The pattern test skips both a null Owner and an owner that does not implement
            // IShell.
            if (Owner is IShell shell)
            {
                shell.IsActivated = true;
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (Owner is IShell shell)
            {
                // Cleared on every deactivation, so the owner's flag is true only while this
                // dialog is the active window.
                shell.IsActivated = false;
            }
        }
    }
}
