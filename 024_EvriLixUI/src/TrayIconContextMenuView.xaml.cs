/*
 * Window that hosts a context menu built from caller-supplied (action, title) pairs and opens it
 * just above the mouse cursor. When the menu closes it closes the window, but the window cancels
 * its own closing and only hides itself, so ShowContextMenu can open it again.
 */
using EvriLix.Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace EvriLix.UI
{
    public partial class TrayIconContextMenuView : Window
    {
        private const string CONTEXT_MENU_KEY = "ContextMenu";
        private const string MENU_ITEM_STYLE_KEY = "MenuItemStyle";

        private const double SHADOW_MARGIN = 16;
        private ContextMenu _contextMenu;

        public TrayIconContextMenuView(params (Action Action, string Title)[] menuItems)
        {
            InitializeComponent();

            _contextMenu = (ContextMenu)this.FindResource(CONTEXT_MENU_KEY);
            
            _contextMenu.CustomPopupPlacementCallback = PlaceAboveCursor;
            _contextMenu.Closed += (s, e) => Close();

            var itemStyle = (Style)this.FindResource(MENU_ITEM_STYLE_KEY);
            foreach (var item in menuItems)
            {
                var menuItem = new MenuItem
                {
                    Header = item.Title,
                    Style = itemStyle,
                };
                menuItem.Click += (_, _) => item.Action();
                _contextMenu.Items.Add(menuItem);
            }
        }

        public void ShowContextMenu()
        {
            _contextMenu.PlacementTarget = this;
            _contextMenu.PlacementRectangle = GetAnchor();
            _contextMenu.IsOpen = true;
        }

        /// <summary>
        /// The offsets shift the popup by the shadow margin, scaled for DPI, so its visible edge
        /// meets the cursor: at 1.5 scale with height 200, y is 24-200=-176. WPF tries the second
        /// placement, mirrored to the cursor's left, if the first doesn't fit.
        /// </summary>
        private CustomPopupPlacement[] PlaceAboveCursor(Size popupSize, Size targetSize, Point offset)
        {
            var dpi = VisualTreeHelper.GetDpi(this);

            double x = -SHADOW_MARGIN * dpi.DpiScaleX;
            double y = SHADOW_MARGIN * dpi.DpiScaleY - popupSize.Height;

            return new[] 
            {
                new CustomPopupPlacement(new Point(x, y), PopupPrimaryAxis.None),
                new CustomPopupPlacement(new Point(-x - popupSize.Width, y), PopupPrimaryAxis.None)
            };
        }

        private Rect GetAnchor()
        {
            if (PresentationSource.FromVisual(this) is null || !MonitorHelper.TryGetCursorPosition(out System.Drawing.Point cursorPosition))
            {
                // An empty rectangle, returned when the window has no presentation source or the
                // cursor can't be read, makes the popup place itself against the target window's
                // bounds instead.
                return Rect.Empty;
            }

            return new Rect(PointFromScreen(new Point(cursorPosition.X, cursorPosition.Y)), new Size(0, 0));
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Visibility = Visibility.Hidden;
            e.Cancel = true;
        }
    }
}
