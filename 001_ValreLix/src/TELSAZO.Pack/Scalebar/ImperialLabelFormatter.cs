/*
 * Turns scalebar numbers into imperial label text with invariant-culture formatting. Inches under
 * 12 become fractions reduced from eighths, feet become whole numbers when close enough, and miles
 * and other units show up to two decimals. FormatValueWithSuffix wraps FormatValue and appends
 * "in", "ft" or "mi", or the enum name for any other unit.
 */
using System;
using System.Globalization;
using Rhino;

namespace TELSAZO.Pack.Scalebar
{
    /// <summary>
    /// Formats scalebar labels in imperial units with appropriate fractional rounding.
    /// Handles inch-, foot- and mile-based display units.
    /// </summary>
    internal sealed class ImperialLabelFormatter : IScalebarLabelFormatter
    {
        /// <summary>
        /// Fractions resolve to the nearest eighth of an inch.
        /// </summary>
        private const int InchDenominator = 8;
        /// <summary>
        /// Nudges values such as 2.9999999999 so that Floor yields the intended whole inch.
        /// </summary>
        private const double Epsilon = 1e-9;

        public string FormatValue(double displayValue, UnitSystem displayUnits)
        {
            return displayUnits switch
            {
                UnitSystem.Inches => FormatInchesFraction(displayValue, InchDenominator),
                UnitSystem.Feet => RoundToNearestIntString(displayValue),
                UnitSystem.Miles => displayValue.ToString("0.##", CultureInfo.InvariantCulture),
                _ => displayValue.ToString("0.##", CultureInfo.InvariantCulture),
            };
        }

        public string FormatValueWithSuffix(double displayValue, UnitSystem displayUnits)
        {
            return displayUnits switch
            {
                UnitSystem.Inches => FormatValue(displayValue, displayUnits) + " in",
                UnitSystem.Feet => FormatValue(displayValue, displayUnits) + " ft",
                UnitSystem.Miles => FormatValue(displayValue, displayUnits) + " mi",
                _ => $"{FormatValue(displayValue, displayUnits)} {displayUnits}"
            };
        }

        private static string RoundToNearestIntString(double v)
        {
            // A value within 1e-7 of an integer prints as that integer, so 11.99999999 gives "12".
            // Otherwise it is rounded to two decimals, so 12.5 gives "12.5".
            double r = Math.Round(v);
            if (Math.Abs(v - r) < 1e-7)
                return r.ToString("0", CultureInfo.InvariantCulture);

            return Math.Round(v, 2).ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats inch values as fractional inches. E.g. 1.5 -> "1 1/2", 0.25 -> "1/4", 12 -> "12".
        /// </summary>
        private static string FormatInchesFraction(double inches, int denom)
        {
            // A non-positive denominator would make the fraction arithmetic meaningless, so the
            // plain decimal is returned instead.
            if (denom <= 0)
                return inches.ToString("0.##", CultureInfo.InvariantCulture);

            bool neg = inches < 0;
            // The work is done on the magnitude and the sign is prefixed on each return.
            // Magnitudes of 12 inches or more skip fractions and print as decimal inches, so 13.3
            // gives "13.3".
            double a = Math.Abs(inches);

            // Let feet mode handle >= 12
            if (a >= 12.0)
                return (neg ? "-" : "") + RoundToNearestIntString(a);
            
            // Split into whole and fraction parts, rounding to nearest 1/denom
            int whole = (int)Math.Floor(a + Epsilon);
            // For 1.95, whole is 1 and 0.95 × 8 = 7.6 rounds to 8. The carry below then turns this
            // into whole 2 with no fraction, giving "2".
            int num = (int)Math.Round((a - whole) * denom);

            // Carry if fraction rounds to full
            if (num == denom)
            {
                whole += 1;
                num = 0;
            }

            // No fraction needed
            if (num == 0)
                return (neg ? "-" : "") + whole.ToString(CultureInfo.InvariantCulture);

            // Reduce fraction
            int g = Gcd(num, denom);
            // Dividing both parts by the GCD reduces the fraction: for 0.25, num is 2 and gcd(2,
            // 8) is 2, giving "1/4". For 1.5, num 4 reduces to "1 1/2".
            num /= g;
            int den = denom / g;

            // No whole part - just fraction
            if (whole == 0)
                return (neg ? "-" : "") + $"{num}/{den}";

            return (neg ? "-" : "") + $"{whole} {num}/{den}";
        }

        /// <summary>
        /// Euclid's algorithm. The absolute value keeps the divisor positive.
        /// </summary>
        private static int Gcd(int a, int b)
        {
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }
            return Math.Abs(a);
        }
    }
}
