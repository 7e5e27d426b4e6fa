/*
 * Formats byte counts as readable sizes and usage as percentages, and rounds quota figures up. It
 * also compares versions on major and minor only, and tests floating-point values for
 * near-equality.
 */
using System;

namespace EvriLix.Core.Extensions
{
    // ReSharper disable once InconsistentNaming
    public static class NumericExtensions
    {
        private const int KiB = 1024;
        private const double NO_DECIMALS_FROM = 1;
        private const double NO_DECIMALS_TILL = 99;

        public static string FormatBytes(this ulong bytes)
        {
            string[] allExtensions = { "B", "KB", "MB", "GB", "TB" };
            double result = bytes;
            int index;

            // Divides by 1024 until the count is below 1024 or the unit reaches TB. For example,
            // 1536 gives result 1.5 and index 1, which formats as 1.5 KB. Each step divides the
            // previous whole quotient, so only the last division keeps a fraction.
            for (index = 0; index < allExtensions.Length - 1 && bytes >= KiB; index++, bytes /= KiB)
            {
                result = bytes / (double)KiB;
            }

            return $"{result:0.##} {allExtensions[index]}";
        }
        public static string CloudQuotaFormatBytes(this ulong bytes)
        {
            // Sizes under 1 GiB are shown in whole MB, sizes under 1 TiB in GB with one decimal,
            // and anything larger in TB; for example, 1.5 GiB gives 1.5 GB.
            if (bytes < Math.Pow(KiB, 3))
            {
                return $"{Math.Round(bytes / Math.Pow(KiB, 2), MidpointRounding.AwayFromZero):f0} MB";
            }
            else if (bytes < Math.Pow(KiB, 4))
            {
                return $"{Math.Round(bytes / Math.Pow(KiB, 3), 1, MidpointRounding.AwayFromZero):f1} GB";
            }
            return $"{Math.Round(bytes / Math.Pow(KiB, 4), 1, MidpointRounding.AwayFromZero):f1} TB";
        }
        public static string FormatBytes(this long bytes)
        {
            return ((ulong)bytes).FormatBytes();
        }

        public static string CalculatePercentage(this ulong current, ulong max)
        {
            // For example, a current of 1 with a max of 3 gives 33.33, which is shown as 33 %.
            return $"{Math.Round(100d * current / max, 0, MidpointRounding.AwayFromZero)} %";
        }

        public static string CalculatePercentage(this long current, long max)
        {
            // Both values are cast to ulong, so they are expected to be non-negative.
            return ((ulong)current).CalculatePercentage((ulong)max);
        }

        /// <summary>
        /// Returns quota used, rounded up to 1 decimal place or to a whole number if quota used falls in between 1 and 99
        /// </summary>
        public static double CloudQuotaGetPercentage(this ulong current, ulong max)
        {
            double raw = (current * 100d) / max;
            bool bigger = raw >= NO_DECIMALS_FROM;
            bool lesser = raw <= NO_DECIMALS_TILL;
            
            if (bigger && lesser)
            {
                // Between 1 and 99 percent inclusive, the value rounds up to a whole number, so
                // 42.1 gives 43. Outside that range one decimal is kept, so 0.42 gives 0.5 and
                // 99.2 gives 99.3.
                return Ceiling(raw);
            }
            return Ceiling(raw, 1);
        }

        public static int CompareToRelease(this Version current, Version other)
        {
            if (current.Major < other.Major)
            {
                return -1;
            }
            if (current.Major > other.Major)
            {
                return 1;
            }
            if (current.Minor < other.Minor)
            {
                return -1;
            }
            if (current.Minor > other.Minor)
            {
                return 1;
            }
            
            // Build and revision are ignored, so 1.2.3 and 1.2.9 compare as equal.
            return 0;
        }

        public static double Ceiling(double a, int decimals)
        {
            double c = Math.Pow(10, decimals);

            // Scales by ten to the power of decimals, rounds up, then scales back; for example,
            // 1.234 with 2 decimals becomes 123.4, then 124, then 1.24.
            return Math.Ceiling(a * c) / c;
        }
        
        public static double Ceiling(double a)
        {
            return Math.Ceiling(a);
        }

        public static bool EqualsToWithinTolerance(this float a, float b, float tolerance)
        {
            // The comparison is strict, so a difference exactly equal to tolerance counts as
            // unequal.
            return Math.Abs(a - b) < tolerance;
        }

        public static bool EqualsToWithinTolerance(this double a, double b, double tolerance)
        {
            return Math.Abs(a - b) < tolerance;
        }
    }
}
