/*
 * A Popup view that can be kept above other windows and that follows its owning window. After the
 * view loads, the view model calls SetHooks, which closes the popup when the window closes or the
 * popup loses focus, and repositions it when the window moves or resizes. Topmost reuses
 * Window.TopmostProperty, and both changing it and opening the popup reapply the z-order to the
 * popup's native window.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

using EvriLix.Sidebar.LockerInfo.ViewModels;
using EvriLix.SystemBase.WinApi;

namespace EvriLix.Sidebar.LockerInfo.Views
{
    public partial class PopupStatusInfoView : System.Windows.Controls.Primitives.Popup
    {
        /// <summary>
        /// Defaults to false, and each change calls UpdateWindow on that instance.
        /// </summary>
        public static DependencyProperty TopmostProperty = Window.TopmostProperty.AddOwner(
            typeof(PopupStatusInfoView),
            new FrameworkPropertyMetadata(false, OnTopmostChanged));

        public void SetHooks(PopupStatusInfoViewModel popupStatusInfoViewModel)
        {
            Window? mainWindow = Window.GetWindow(popupStatusInfoViewModel.PlacementTarget);

            if (mainWindow != null)
            {
                mainWindow.Closing += (sender, e) => popupStatusInfoViewModel.Close();
                mainWindow.LocationChanged += UpdateLocation;
                mainWindow.SizeChanged += UpdateLocation;
            }

            LostFocus += (sender, e) => popupStatusInfoViewModel.Close();
        }

        /// <summary>
        /// Moving the offset by one and back forces WPF to recompute the popup position so it
        /// tracks the window; assigning the same value alone would raise no change.
        /// </summary>
        private void UpdateLocation(object sender, EventArgs e)
        {
            var offset = SyncInfoPopup.HorizontalOffset;
            SyncInfoPopup.HorizontalOffset = offset + 1;
            SyncInfoPopup.HorizontalOffset = offset;
        }

        public bool Topmost
        {
            get => (bool?)GetValue(TopmostProperty) ?? false;
            set => SetValue(TopmostProperty, value);
        }

        private static void OnTopmostChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
            => (obj as PopupStatusInfoView)?.UpdateWindow();

        protected override void OnOpened(EventArgs e)
            => UpdateWindow();

        public PopupStatusInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing until the child has an HwndSource, so calls made before the popup opens
        /// return quietly. It keeps the current left and top and uses Width and Height when they
        /// are set, otherwise the native rectangle's size; for example, left 100 and right 400 give
        /// a width of 300.
        /// </summary>
        private void UpdateWindow()
        {
            var presentationSource = (HwndSource?)PresentationSource.FromVisual(Child);

            if (presentationSource == null)
            {
                return;
            }

            var handle = presentationSource.Handle;

            if (NativeMethods.GetWindowRect(handle, out RECT rect))
            {
                NativeMethods.SetWindowPos(
                    handle,
                    new IntPtr(Topmost ? -1 : -2),
                    rect.Left,
                    rect.Top,
                    double.IsNaN(Width) ? rect.Right - rect.Left : (int)Width,
                    double.IsNaN(Height) ? rect.Bottom - rect.Top : (int)Height,
                    0x0010);
            }
        }
    }
}
