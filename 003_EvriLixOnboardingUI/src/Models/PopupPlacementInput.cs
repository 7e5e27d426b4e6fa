/*
 * Mutable WPF geometry inputs for positioning a popup: its size, the target offset, the arrow size
 * and spacing, and the requested placement.
 */
using System.Windows;
using EvriLix.Data.Enums;

namespace EvriLix.OnboardingUI.Models
{
    public struct PopupPlacementInput
    {
        public Size PopupSize { get; set; }

        public Vector TargetOffset { get; set; }

        public Size ArrowSize { get; set; }

        public double ArrowMargin { get; set; }

        public double ArrowDistance { get; set; }

        public PlacementEnum Placement { get; set; }
    }
}
