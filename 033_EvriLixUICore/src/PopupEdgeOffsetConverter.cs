/*
 * Computes a horizontal offset as the anchor width minus the measured width, plus an optional
 * third chrome value. It returns 0 for too few values or a non-finite result.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvriLix.UI.Core {
    public class PopupEdgeOffsetConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            if (values.Length < 2) return 0.0;

            double anchorWidth   = values[0] is double aw ? aw : 0.0;
            // A NaN measured width falls back to the anchor width, so the first two terms cancel.
            // Example: anchor 200, measured 260 and chrome 8 give -52.
            double measuredWidth = values[1] is double mw && !double.IsNaN(mw) ? mw : anchorWidth;
            double chrome        = values.Length > 2 ? values[2] as double? ?? 0.0 : 0.0;
            double result        = anchorWidth - measuredWidth + chrome;
            return double.IsNaN(result) || double.IsInfinity(result) ? 0.0 : result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
