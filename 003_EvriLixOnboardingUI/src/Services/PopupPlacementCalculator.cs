/*
 * Computes where a popup goes relative to a target point so that the popup's arrow points at that
 * target. It returns that offset together with the side the arrow is drawn on.
 */
using System;
using System.Windows;
using EvriLix.Data.Enums;
using EvriLix.OnboardingUI.Extensions;
using EvriLix.OnboardingUI.Models;

namespace EvriLix.OnboardingUI.Services {
    public static class PopupPlacementCalculator {
        public static PopupPlacementOutput GetPlacement(PopupPlacementInput data) {
            var arrowDistance = data.ArrowDistance;
            var arrowMargin = data.ArrowMargin;

            var arrowWidth = data.ArrowSize.Width;
            var popupWidth = data.PopupSize.Width;
            var popupHeight = data.PopupSize.Height;

            Vector placementVector;
            // This is the distance from the popup's edge to the arrow's centre. Subtracting it
            // lines the arrow up with the target; for example, a margin of 10 and an arrow width
            // of 16 give 18.
            var offsetBeforeArrow = arrowMargin + arrowWidth / 2;

            switch (data.Placement) {
                case PlacementEnum.LeftTop:
                    // With a popup width of 200, height 100, arrow distance 8 and the 18 above,
                    // this gives (-182, -108). The popup then spans x from -182 to 18, so the
                    // arrow centre sits 18 in from its right edge, and its bottom edge lies 8
                    // above the target.
                    placementVector = new Vector(-popupWidth + offsetBeforeArrow, -popupHeight - arrowDistance);
                    break;
                case PlacementEnum.Top:
                    placementVector = new Vector(-offsetBeforeArrow, -popupHeight - arrowDistance);
                    break;
                case PlacementEnum.RightTop:
                    placementVector = new Vector(arrowDistance, -popupHeight + offsetBeforeArrow);
                    break;
                case PlacementEnum.Right:
                    placementVector = new Vector(arrowDistance, -offsetBeforeArrow);
                    break;
                case PlacementEnum.LeftBottom:
                    placementVector = new Vector(-popupWidth + offsetBeforeArrow, +arrowDistance);
                    break;
                case PlacementEnum.Bottom:
                    placementVector = new Vector(-offsetBeforeArrow, arrowDistance);
                    break;
                case PlacementEnum.RightBottom:
                    placementVector = new Vector(-popupWidth - arrowDistance, -popupHeight + offsetBeforeArrow);
                    break;
                case PlacementEnum.Left:
                    placementVector = new Vector(-popupWidth - arrowDistance, -offsetBeforeArrow);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(data.Placement));
            }

            // The arrow is drawn on the side opposite the placement, and the computed vector is
            // shifted by the target's own offset.
            return new PopupPlacementOutput {
                ArrowPlacement = data.Placement.GetOpposite(),
                Offset = placementVector + data.TargetOffset
            };
        }
    }
}
