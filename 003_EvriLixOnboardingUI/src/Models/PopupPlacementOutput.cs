/*
 * Result of positioning a popup: the offset to apply and the placement for its arrow.
 */
using System.Windows;
using EvriLix.Data.Enums;

namespace EvriLix.OnboardingUI.Models
{
    public struct PopupPlacementOutput
    {
        public Vector Offset { get; set; }

        public PlacementEnum ArrowPlacement { get; set; }
    }
}
