/*
 * Formats scalebar numbers for metric labels. The number of decimals shrinks as the magnitude
 * grows, and a unit suffix is appended. FormatValue passes no culture, so the decimal separator
 * follows the current culture.
 */
using System;
using Rhino;

namespace TELSAZO.Pack.Scalebar
{
    /// <summary>
    /// Formats scalebar labels in metric units with appropriate decimal precision.
    /// </summary>
    internal sealed class MetricLabelFormatter : IScalebarLabelFormatter
    {
        /// <summary>
        /// Centimeters and any unlisted unit fall to the default branch, which appends the enum
        /// name, for example "Centimeters".
        /// </summary>
        public string FormatValueWithSuffix(double displayValue, UnitSystem displayUnits)
        {
            return displayUnits switch
            {
                UnitSystem.Meters => FormatValue(displayValue, displayUnits) + " m",
                UnitSystem.Millimeters => FormatValue(displayValue, displayUnits) + " mm",
                UnitSystem.Kilometers => FormatValue(displayValue, displayUnits) + " km",
                UnitSystem.Feet => FormatValue(displayValue, displayUnits) + " ft",
                UnitSystem.Inches => FormatValue(displayValue, displayUnits) + " in",
                _ => FormatValue(displayValue, displayUnits) + " " + displayUnits.ToString(),
            };
        }

        public string FormatValue(double displayValue, UnitSystem displayUnits)
        {
            // Precision is chosen from the magnitude, so negative values get the same number of
            // decimals as positive ones.
            double a = Math.Abs(displayValue);

            switch (displayUnits)
            {
                case UnitSystem.Millimeters:
                    // Millimeters: 0.05 gives "0.05", 2.34 gives "2.3", and 12.6 gives "13".
                    return a < 0.1 ? displayValue.ToString("0.###") :
                           a < 1.0 ? displayValue.ToString("0.##") :
                           a < 10.0 ? displayValue.ToString("0.#") : displayValue.ToString("0");

                case UnitSystem.Meters:
                    // Meters follow the millimeter bands up to 10, but at 10 or more they keep up
                    // to two decimals, so 12.5 gives "12.5".
                    return a < 0.1 ? displayValue.ToString("0.###") :
                           a < 1.0 ? displayValue.ToString("0.##") :
                           a < 10.0 ? displayValue.ToString("0.#") : displayValue.ToString("0.##");

                case UnitSystem.Kilometers:
                    return a < 1.0 ? displayValue.ToString("0.###") : displayValue.ToString("0.##");

                default:
                    return displayValue.ToString("0.##");
            }
        }
    }
}
