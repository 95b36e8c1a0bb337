/*
 * Chooses the metric display unit for a scalebar from the scale factor and converts values between
 * units. It also rounds a raw bar length down to a "nice" 1, 2 or 5 times a power of ten. Targets
 * that are not metric pass through unchanged as the display unit.
 */
using Rhino;

namespace TELSAZO.Pack.Scalebar
{
    /// <summary>
    /// Determines metric display units based on scale factor and ensures metric-to-metric
    /// conversion correctness (e.g., mm -> m -> km for km/m scalebars).
    /// </summary>
    internal sealed class MetricUnitsPolicy : IScalebarUnitsPolicy
    {
        /// <summary>
        /// A factor between 0 and 1 is inverted, so 0.01 is treated as 100. Zero, negative values
        /// and values of 1 or more are kept as they are.
        /// </summary>
        private static double NormalizeToRatio(double scaleFactor)
        {
            // Convert display-to-model ratio to model-per-display ratio
            return scaleFactor > 0.0 && scaleFactor < 1.0 ? 1.0 / scaleFactor : scaleFactor;
        }

        private static bool IsMetric(UnitSystem u) =>
            u == UnitSystem.Millimeters || u == UnitSystem.Centimeters ||
            u == UnitSystem.Meters || u == UnitSystem.Kilometers;

        public UnitSystem ComputeDisplayUnits(double scaleFactor, UnitSystem targetUnits, ScalebarRenderOptions opt)
        {
            double factor = NormalizeToRatio(scaleFactor);

            if (!IsMetric(targetUnits))
                return targetUnits;

            // After normalizing, factor 5 gives millimeters, 100 gives meters, and 20000 gives
            // kilometers.
            if (factor < 10.0) return UnitSystem.Millimeters;
            if (factor >= 10000.0) return UnitSystem.Kilometers;
            return UnitSystem.Meters;
        }

        public double ToDisplayValue(double valueInTargetUnits, UnitSystem targetUnits, UnitSystem displayUnits)
        {
            // Skips the multiplication when the units already match.
            return targetUnits == displayUnits ? valueInTargetUnits :
                   valueInTargetUnits * RhinoMath.UnitScale(targetUnits, displayUnits);
        }

        public double ComputeBestFit(double fitRawInTargetUnits, double scaleFactor, UnitSystem targetUnits)
        {
            // The nice value is at most the raw length. A non-positive result falls back to two
            // significant digits, and finally to plain rounding.
            double nice = RoundDownToNice(fitRawInTargetUnits);
            if (nice <= 0.0)
                nice = RoundToSignificantDigits(fitRawInTargetUnits, 2);

            return nice <= 0.0 ? System.Math.Round(fitRawInTargetUnits) : nice;
        }

        /// <summary>
        /// Zero or negative input returns 0, so the caller's fallbacks handle it.
        /// </summary>
        private static double RoundDownToNice(double value)
        {
            if (value <= 0) return 0.0;

            // For 730, exp is 2 and pow is 100. The candidates 100, 200 and 500 fit, but 1000 does
            // not, so the result is 500.
            double exp = System.Math.Floor(System.Math.Log10(value));
            double pow = System.Math.Pow(10.0, exp);
            double[] steps = { 1.0, 2.0, 5.0, 10.0 };

            double best = 0.0;
            foreach (double step in steps)
            {
                double candidate = step * pow;
                // The small tolerance accepts a candidate that floating-point error pushed just
                // past the value.
                if (candidate <= value + 1e-12)
                    best = candidate;
                else
                    break;
            }

            if (best <= 0.0)
            {
                // This second pass, one decade lower, runs only if even 1 × pow exceeded the
                // value, such as when Log10 rounds up.
                double pow2 = pow / 10.0;
                foreach (double step in steps)
                {
                    double candidate = step * pow2;
                    if (candidate <= value + 1e-12)
                        best = candidate;
                    else
                        break;
                }
            }

            return best <= 0.0 ? RoundToSignificantDigits(value, 2) : best;
        }

        private static double RoundToSignificantDigits(double d, int digits)
        {
            if (d == 0.0) return 0.0;
            // For 1234 with 2 digits, floor(log10) is 3, so the unit digit is 10^(3 + 1 - 2) =
            // 100, and round(12.34) × 100 gives 1200.
            double digit = System.Math.Pow(10.0, System.Math.Floor(System.Math.Log10(System.Math.Abs(d))) + 1.0 - digits);
            return System.Math.Round(d / digit) * digit;
        }
    }
}
