using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using EvriLix.MigrationUI.ViewModels;

namespace EvriLix.MigrationUI.Views
{
    // EvriLix.Popup (046) is a namespace in this assembly too.
    using Popup = System.Windows.Controls.Primitives.Popup;

    public partial class MigrationTooltipView : UserControl
    {
        public MigrationTooltipView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Places the popup that holds this view at the view model's target, opens and closes it
        /// with IsOpen, and moves it along when the main window moves or is resized.
        /// </summary>
        public void SetPositionChanged(MigrationTooltipViewModel migrationTooltipViewModel)
        {
            if (Parent is not Popup popup)
            {
                return;
            }

            popup.PlacementTarget = migrationTooltipViewModel.PlacementTarget;
            popup.Placement = PlacementMode.Right;
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(MigrationTooltipViewModel.IsOpen)) { Source = migrationTooltipViewModel });

            Window mainWindow = Window.GetWindow(migrationTooltipViewModel.PlacementTarget);
            if (mainWindow != null)
            {
                mainWindow.LocationChanged += (sender, e) => UpdateLocation(popup);
                mainWindow.SizeChanged += (sender, e) => UpdateLocation(popup);
            }
        }

        /// <summary>
        /// A popup does not follow its target by itself; nudging the offset makes WPF place it anew.
        /// </summary>
        private static void UpdateLocation(Popup popup)
        {
            var offset = popup.HorizontalOffset;
            popup.HorizontalOffset = offset + 1;
            popup.HorizontalOffset = offset;
        }
    }
}
