using System;

namespace EvriLix.Data.Enums {

    /// <summary>
    /// Where a popup's arrow stands for a placement: its grid row and column (0 to 4) and its angle.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PopupArrowPositionAttribute : Attribute {
        public int Row { get; }
        public int Column { get; }
        public int Angle { get; }

        public PopupArrowPositionAttribute(int row, int column, int angle) {
            Row = row;
            Column = column;
            Angle = angle;
        }
    }
}
