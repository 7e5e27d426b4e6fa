/*
 * Extension methods on PlacementEnum: one collapses the twelve listed side and corner values into
 * WPF's four side-only PlacementMode values, and the other mirrors a placement to the opposite
 * side. The two methods are independent and neither calls the other.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using EvriLix.Data.Enums;

namespace EvriLix.OnboardingUI.Extensions
{
    public static class PlacementEnumExtension
    {
        /// <summary>
        /// Corner variants lose their second alignment, so RightTop and RightBottom both give
        /// PlacementMode.Right. Any value not listed, including a cast from an undefined number,
        /// falls back to Top instead of throwing.
        /// </summary>
        public static PlacementMode GetPlacement(this PlacementEnum value) =>
            value switch
            {
                PlacementEnum.Right => PlacementMode.Right,
                PlacementEnum.RightTop => PlacementMode.Right,
                PlacementEnum.RightBottom => PlacementMode.Right,
                PlacementEnum.Top => PlacementMode.Top,
                PlacementEnum.TopLeft => PlacementMode.Top,
                PlacementEnum.TopRight => PlacementMode.Top,
                PlacementEnum.Left => PlacementMode.Left,
                PlacementEnum.LeftTop => PlacementMode.Left,
                PlacementEnum.LeftBottom => PlacementMode.Left,
                PlacementEnum.Bottom => PlacementMode.Bottom,
                PlacementEnum.BottomLeft => PlacementMode.Bottom,
                PlacementEnum.BottomRight => PlacementMode.Bottom,
                _ => PlacementMode.Top
            };

        /// <summary>
        /// Flips both the side and the corner, so TopLeft becomes BottomRight rather than
        /// BottomLeft. Applying it twice returns the input, for example RightTop to LeftBottom and
        /// back to RightTop.
        /// </summary>
        public static PlacementEnum GetOpposite(this PlacementEnum value)
        {
            switch (value)
            {
                case PlacementEnum.TopLeft:
                    return PlacementEnum.BottomRight;
                case PlacementEnum.TopRight:
                    return PlacementEnum.BottomLeft;
                case PlacementEnum.RightTop:
                    return PlacementEnum.LeftBottom;
                case PlacementEnum.RightBottom:
                    return PlacementEnum.LeftTop;
                case PlacementEnum.BottomLeft:
                    return PlacementEnum.TopRight;
                case PlacementEnum.BottomRight:
                    return PlacementEnum.TopLeft;
                case PlacementEnum.LeftTop:
                    return PlacementEnum.RightBottom;
                case PlacementEnum.LeftBottom:
                    return PlacementEnum.RightTop;
                case PlacementEnum.Top:
                    return PlacementEnum.Bottom;
                case PlacementEnum.Right:
                    return PlacementEnum.Left;
                case PlacementEnum.Bottom:
                    return PlacementEnum.Top;
                case PlacementEnum.Left:
                    return PlacementEnum.Right;
                default:
                    // Unlike GetPlacement, an unlisted value throws here, and the exception
                    // carries that value.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
