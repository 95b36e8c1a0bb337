/*
 * Builds scale label text for details and provides unit symbols and feet-inch formatting.
 * BuildScaleLabel picks an architectural form ("1\" = ...") when the paper unit is inches and
 * either unit is imperial. Otherwise it builds a "1:N" ratio from the unitless model-to-paper
 * scale. A paper size name, when given, is appended after "@".
 */
using System;
using System.Globalization;
using Rhino;
using TELSAZO.Pack.Data;

namespace TELSAZO.Pack.Scalebar
{
    /// <summary>
    /// Static helpers for scalebar formatting, unit determination, and scale label construction.
    /// </summary>
    internal static class ScalebarHelpers
    {
        private static double PaperToModel(double paperValue, UnitSystem paperUnits, UnitSystem modelUnits)
        {
            return paperValue * RhinoMath.UnitScale(paperUnits, modelUnits);
        }

        private static double ModelToPaper(double modelValue, UnitSystem modelUnits, UnitSystem paperUnits)
        {
            return modelValue * RhinoMath.UnitScale(modelUnits, paperUnits);
        }

        public static bool IsImperialUnit(UnitSystem u) =>
            u == UnitSystem.Inches || u == UnitSystem.Feet ||
            u == UnitSystem.Yards || u == UnitSystem.Miles;

        public static string BuildScaleLabel(UnitSystem modelUnits, UnitSystem paperUnits,
            double modelToPaperScale, string? paperSizeName)
        {
            bool hasPaperName = !string.IsNullOrWhiteSpace(paperSizeName);

            // Architectural-style
            if (IsImperialUnit(paperUnits) || IsImperialUnit(modelUnits))
            {
                // Feet/inches special case
                if (paperUnits == UnitSystem.Inches && modelUnits == UnitSystem.Feet)
                {
                    // A paper-inch-per-model-foot scale of 0.25 gives 1 / 0.25 × 12 = 48 inches,
                    // so the label reads 1" = 4'-0".
                    string den = FormatFeetInches(1.0 / modelToPaperScale * 12.0);
                    return hasPaperName ? $"1\" = {den} @ {paperSizeName}" : $"1\" = {den}";
                }

                // General imperial (e.g., inches -> meters)
                if (paperUnits == UnitSystem.Inches)
                {
                    // Scale 0.01 with model meters gives "1\" = 100m".
                    double den = 1.0 / modelToPaperScale;
                    string s = den.ToString("0.##", CultureInfo.InvariantCulture);
                    string modelSym = UnitSymbol(modelUnits);
                    return hasPaperName ? $"1\" = {s}{modelSym} @ {paperSizeName}" : $"1\" = {s}{modelSym}";
                }

                // Default ratio format
                string textArch = FormatRatioText(ComputePaperToModelRatioFromModelToPaperScale(modelToPaperScale * RhinoMath.UnitScale(paperUnits, modelUnits)));
                return hasPaperName ? $"1:{textArch} @ {paperSizeName}" : $"1:{textArch}";
            }

            // Standard metric/ratio display
            string text = FormatRatioText(ComputePaperToModelRatioFromModelToPaperScale(modelToPaperScale * RhinoMath.UnitScale(paperUnits, modelUnits)));
            return hasPaperName ? $"1:{text} @ {paperSizeName}" : $"1:{text}";
        }

        public static string UnitSymbol(UnitSystem u) => u switch
        {
            UnitSystem.Inches => "\"",
            UnitSystem.Feet => "'",
            UnitSystem.Yards => "yd",
            UnitSystem.Miles => "mi",
            UnitSystem.Millimeters => "mm",
            UnitSystem.Centimeters => "cm",
            UnitSystem.Meters => "m",
            UnitSystem.Kilometers => "km",
            _ => u.ToString()
        };

        public static string FormatFeetInches(double totalInches)
        {
            // Rounds to the nearest sixteenth, then splits into feet and whole inches. For 47.9,
            // the rounded value is 47.875, which gives 3 feet and round(11.875) = 12 inches. The
            // carry below turns this into 4'-0".
            double roundedInches = Math.Round(totalInches * 16.0) / 16.0;
            int feet = (int)Math.Floor(roundedInches / 12.0);
            int inches = (int)Math.Round(roundedInches - feet * 12.0);
            if (inches == 12) { feet++; inches = 0; }
            return $"{feet}'-{inches}\"";
        }

        /// <summary>
        /// Converts model-to-paper scale (e.g., 96 for 1/8"=1') to paper-to-model ratio (1/96).
        /// </summary>
        public static double ComputePaperToModelRatioFromModelToPaperScale(double modelToPaperScale)
        {
            // A zero or negative scale yields a ratio of 1 instead of dividing by zero or
            // producing a negative ratio.
            if (modelToPaperScale <= 0.0) return 1.0;
            return 1.0 / modelToPaperScale;
        }

        public static string FormatRatioText(double paperToModelRatio)
        {
            // Invariant culture keeps the ratio text the same on every machine locale.
            return paperToModelRatio.ToString(SettingDefaults.DETAIL_SCALE_FORMAT_STRING, CultureInfo.InvariantCulture);
        }
    }
}
