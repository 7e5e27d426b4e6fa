/*
 * Extends the WPF Popup so an onboarding popup follows the window of its placement target, moves
 * its offsets to suit its own size, and can be kept above other windows. SetPositionChanged has to
 * be called once the view model is known. It ties the host window's moves and resizes to
 * UpdateLocation, which forces the popup to be placed again, and ties the content panel's resizes
 * to PopupContainer_SizeChanged. Topmost is applied through Win32 calls on the popup's own window
 * handle when the popup opens, and again whenever the property changes while it is open.
 */
using EvriLix.SystemBase.WinApi;
using EvriLix.Data.Enums;
using EvriLix.Popup.ViewModels;
using System;
using System.Windows;
using System.Windows.Interop;
using DependencyObject = System.Windows.DependencyObject;
using DependencyPropertyChangedEventArgs = System.Windows.DependencyPropertyChangedEventArgs;
using NativeMethods = EvriLix.SystemBase.WinApi.NativeMethods;
using Point = System.Windows.Point;
using RECT = EvriLix.SystemBase.WinApi.RECT;
using SizeChangedEventArgs = System.Windows.SizeChangedEventArgs;
using StackPanel = System.Windows.Controls.StackPanel;
using UIElement = System.Windows.UIElement;

namespace EvriLix.Popup.Views
{
    public partial class PopupView : System.Windows.Controls.Primitives.Popup
    {
        /// <summary>
        /// Reuses Window.TopmostProperty instead of registering a new property, with a default of
        /// false, and routes every change to OnTopmostChanged.
        /// </summary>
        public static DependencyProperty TopmostProperty = Window.TopmostProperty.AddOwner(
            typeof(PopupView), new FrameworkPropertyMetadata(false, OnTopmostChanged));

        public bool Topmost
        {
            get => (bool)GetValue(TopmostProperty);
            set => SetValue(TopmostProperty, value);
        }

        public PopupView()
        {
            InitializeComponent();
        }

        public void SetPositionChanged(PopupViewModel popupViewModel)
        {
            var window = Window.GetWindow(popupViewModel.PlacementTarget);
            if (window != null)
            {
                window.LocationChanged += UpdateLocation;
                window.SizeChanged += UpdateLocation;
                // Closing the host window also closes the popup through its view model, passing
                // true.
                window.Closing += (sender, e) => popupViewModel.Close(true);
            }

            PopupContainer.SizeChanged += PopupContainer_SizeChanged;
        }

        /// <summary>
        /// Moves the popup by the content's new size, counted from the offset it already has. With
        /// AlignedTopLeft and a width of 200, the horizontal offset drops by 100. With
        /// AlignedTopRight and a width of 300, it drops by 200. Placements not listed here leave
        /// the offsets unchanged, and so does a DataContext that is not a PopupViewModel.
        /// </summary>
        private void PopupContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var placement = (DataContext as PopupViewModel)?.Placement;
            if (placement != null)
                switch (placement)
                {
                    case PlacementEnum.AlignedTopLeft:
                    case PlacementEnum.AlignedBottomLeft:
                        OnboardingPopup.HorizontalOffset -= (e.NewSize.Width / 2);
                        break;
                    
                    case PlacementEnum.AlignedTopRight:
                    case PlacementEnum.AlignedBottomRight:
                        OnboardingPopup.HorizontalOffset -= e.NewSize.Width - 100;
                        break;
                    
                    case PlacementEnum.AlignedTop:
                    case PlacementEnum.AlignedBottom:
                        OnboardingPopup.VerticalOffset -= (e.NewSize.Height / 2);
                        break;
                    
                    case PlacementEnum.Top:
                    case PlacementEnum.Bottom:
                        OnboardingPopup.VerticalOffset -= e.NewSize.Height - 100;
                        break;
                }
        }

        /// <summary>
        /// A new HorizontalOffset value makes the Popup work out its position again, so stepping
        /// one unit away and back forces that after the window moves, with no net change.
        /// </summary>
        private void UpdateLocation(object sender, EventArgs e)
        {
            var right = OnboardingPopup.HorizontalOffset;
            OnboardingPopup.HorizontalOffset = right + 1;
            OnboardingPopup.HorizontalOffset = right;
        }

        private static void OnTopmostChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var view = obj as PopupView;
            // Only an open popup has a Child backed by an HwndSource; before it opens, OnOpened
            // applies the value instead.
            if (view?.Child != null && PresentationSource.FromVisual(view.Child) is HwndSource)
                view.UpdateWindow();
        }

        protected override void OnOpened(EventArgs e)
        {
            UpdateWindow();
        }

        /// <summary>
        /// Needs the popup open, since Child must already have an HwndSource. Keeps the current
        /// left and top, and applies the popup's Width and Height (the current size where they are
        /// unset) along with the topmost or non-topmost z-order, without activating the popup.
        /// </summary>
        private void UpdateWindow()
        {
            var handle = ((HwndSource)PresentationSource.FromVisual(Child)).Handle;
            if (NativeMethods.GetWindowRect(handle, out RECT rect))
            {
                NativeMethods.SetWindowPos(
                    handle,
                    Topmost ? new IntPtr(HWND_TOPMOST) : new IntPtr(HWND_NOTOPMOST),
                    rect.Left,
                    rect.Top,
                    double.IsNaN(Width) ? rect.Right - rect.Left : (int)Width,
                    double.IsNaN(Height) ? rect.Bottom - rect.Top : (int)Height,
                    0x0010
                );
            }
        }

        /// <summary>
        /// These are Win32 insert-after handles for SetWindowPos: -1 lifts the window above all
        /// non-topmost windows, and -2 moves it back below the topmost ones.
        /// </summary>
        private const int HWND_TOPMOST = -1;
        private const int HWND_NOTOPMOST = -2;
    }
}
