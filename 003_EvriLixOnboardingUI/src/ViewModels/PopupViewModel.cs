using System.Windows;
using System.Windows.Controls.Primitives;
using Caliburn.Micro;
using EvriLix.Data.Enums;
using EvriLix.OnboardingUI.Models;
using EvriLix.OnboardingUI.Services;

namespace EvriLix.OnboardingUI.ViewModels
{
    /// <summary>
    /// An onboarding popup: its config item, step and action, placed beside its target by PlacementCallback so
    /// that its arrow points at the target's centre.
    /// </summary>
    public class PopupViewModel : Screen
    {
        // An arrow of 16 x 8, 10 from the popup's edge, its tip 8 from the target.
        private static readonly Size ArrowSize = new Size(16, 8);
        private const double ARROW_MARGIN = 10;
        private const double ARROW_DISTANCE = 8;

        private PlacementEnum _arrowPlacement;

        public PopupViewModel(PopupDisplayData displayData)
        {
            DisplayData = displayData;
        }

        public PopupDisplayData DisplayData { get; }

        public PlacementEnum ArrowPlacement
        {
            get => _arrowPlacement;
            private set => Set(ref _arrowPlacement, value);
        }

        public CustomPopupPlacementCallback PlacementCallback => Place;

        private CustomPopupPlacement[] Place(Size popupSize, Size targetSize, Point offset)
        {
            var placement = PopupPlacementCalculator.GetPlacement(new PopupPlacementInput
            {
                PopupSize = popupSize,
                TargetOffset = new Vector(targetSize.Width / 2 + offset.X, targetSize.Height / 2 + offset.Y),
                ArrowSize = ArrowSize,
                ArrowMargin = ARROW_MARGIN,
                ArrowDistance = ARROW_DISTANCE,
                Placement = DisplayData.Item.Placement
            });
            ArrowPlacement = placement.ArrowPlacement;

            return new[] { new CustomPopupPlacement(new Point(placement.Offset.X, placement.Offset.Y), PopupPrimaryAxis.None) };
        }
    }
}
