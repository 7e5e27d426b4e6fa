using System;
using System.Collections;

namespace EvriLix.Core.Comparators
{
    /// <summary>
    /// Orders names as a reader does: runs of digits by their number ("file2" before "file10"),
    /// the rest case-insensitively; nulls first. Values that are not strings compare by ToString.
    /// Subclasses that sort items compare their names through Compare.
    /// </summary>
    public class AlphaNumericComparer : IComparer
    {
        public virtual int Compare(object x, object y)
        {
            return CompareNames(x?.ToString(), y?.ToString());
        }

        private static int CompareNames(string x, string y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i, startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;

                    var numberX = x.AsSpan(startX, i - startX).TrimStart('0');
                    var numberY = y.AsSpan(startY, j - startY).TrimStart('0');
                    // The longer number (without leading zeros) is the larger; equal lengths compare digit by digit.
                    var byNumber = numberX.Length != numberY.Length
                        ? numberX.Length.CompareTo(numberY.Length)
                        : numberX.SequenceCompareTo(numberY);
                    if (byNumber != 0)
                        return byNumber;
                    continue;
                }

                var byChar = string.Compare(x, i, y, j, 1, StringComparison.CurrentCultureIgnoreCase);
                if (byChar != 0)
                    return byChar;
                i++;
                j++;
            }

            var byRest = (x.Length - i).CompareTo(y.Length - j);
            return byRest != 0 ? byRest : string.Compare(x, y, StringComparison.Ordinal);
        }
    }
}
