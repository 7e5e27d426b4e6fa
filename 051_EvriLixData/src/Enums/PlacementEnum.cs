namespace EvriLix.Data.Enums {

    /// <summary>
    /// Arrow row and column run 0 to 4 with angles 0, 90, 180 or -90; e.g. TopCenter is (4, 2,
    /// 180), LeftMiddle is (2, 4, 90).
    /// </summary>
    public enum PlacementEnum {
        [PopupArrowPosition(4, 1, 180)]
        TopLeft,

        [PopupArrowPosition(4, 2, 180)]
        TopCenter,

        [PopupArrowPosition(4, 3, 180)]
        TopRight,

        [PopupArrowPosition(1, 0, -90)]
        RightTop,

        [PopupArrowPosition(2, 0, -90)]
        RightMiddle,

        [PopupArrowPosition(3, 0, -90)]
        RightBottom,

        [PopupArrowPosition(0, 1, 0)]
        BottomLeft,

        [PopupArrowPosition(0, 2, 0)]
        BottomCenter,

        [PopupArrowPosition(0, 3, 0)]
        BottomRight,

        [PopupArrowPosition(1, 4, 90)]
        LeftTop,

        [PopupArrowPosition(2, 4, 90)]
        LeftMiddle,

        [PopupArrowPosition(3, 4, 90)]
        LeftBottom,

        // The onboarding popup's placements along one edge of its target, which PopupView shifts by its size.
        AlignedTopLeft,
        AlignedTopRight,
        AlignedTop,
        AlignedBottomLeft,
        AlignedBottomRight,
        AlignedBottom,

        // The onboarding popups' names for the middle of each side.
        Top = TopCenter,
        Right = RightMiddle,
        Bottom = BottomCenter,
        Left = LeftMiddle
    }
}
