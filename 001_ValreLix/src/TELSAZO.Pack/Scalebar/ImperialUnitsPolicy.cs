/*
 * Chooses the imperial display unit for a scalebar from the scale factor: miles at 20000 or above,
 * inches at 5 or below, feet otherwise. It converts values with RhinoMath.UnitScale and snaps a
 * raw bar length to a round step in the display unit. ComputeBestFit repeats the threshold test
 * instead of calling ComputeDisplayUnits, so the two must be changed together.
 */
using System;
using Rhino;

namespace TELSAZO.Pack.Scalebar
{
    /// <summary>
    /// Determines imperial display units based on scale factor and handles conversion
    /// from target units to imperial display units.
    /// </summary>
    internal sealed class ImperialUnitsPolicy : IScalebarUnitsPolicy
    {
        public UnitSystem ComputeDisplayUnits(double scaleFactor, UnitSystem targetUnits, ScalebarRenderOptions opt)
        {
            if (scaleFactor >= 20000.0)
                return UnitSystem.Miles;

            if (scaleFactor <= 5.0)
                return UnitSystem.Inches;

            return UnitSystem.Feet;
        }

        public double ToDisplayValue(double valueInTargetUnits, UnitSystem targetUnits, UnitSystem displayUnits)
        {
            double factor = RhinoMath.UnitScale(targetUnits, displayUnits);
            return valueInTargetUnits * factor;
        }

        public double ComputeBestFit(double fitRawInTargetUnits, double scaleFactor, UnitSystem targetUnits)
        {
            UnitSystem displayUnits = scaleFactor >= 20000.0 ? UnitSystem.Miles :
                scaleFactor <= 5.0 ? UnitSystem.Inches : UnitSystem.Feet;

            // The step is picked in display units and then converted to target units, so snapping
            // happens in whole display steps.
            double stepDisp = ComputeStep(displayUnits, scaleFactor);
            double displayToTarget = RhinoMath.UnitScale(displayUnits, targetUnits);
            double stepInTarget = stepDisp * displayToTarget;

            // Guards the division below against a zero or negative step.
            if (stepInTarget <= 0.0)
                return fitRawInTargetUnits;

            // At scale factor 100 the unit is feet and the step is 5 ft, which is 60 in when the
            // target is inches. A raw length of 130 in gives round(2.17) × 60 = 120 in.
            double snapped = Math.Round(fitRawInTargetUnits / stepInTarget) * stepInTarget;
            // A raw length under half a step would snap to zero, so the raw value is rounded
            // instead.
            return snapped != 0.0 ? snapped : Math.Round(fitRawInTargetUnits);
        }

        /// <summary>
        /// Coarser steps for larger scale factors. For example, feet at factor 300 use 10 ft, and
        /// miles at 60000 use 0.5 mi.
        /// </summary>
        private static double ComputeStep(UnitSystem displayUnits, double scaleFactor)
        {
            if (displayUnits == UnitSystem.Inches)
            {
                if (scaleFactor <= 2.0) return 1.0;
                if (scaleFactor <= 5.0) return 2.0;
                return 6.0;
            }

            if (displayUnits == UnitSystem.Miles)
            {
                if (scaleFactor < 50000.0) return 0.25;
                if (scaleFactor < 100000.0) return 0.50;
                return 1.0;
            }

            if (scaleFactor < 50.0) return 1.0;
            if (scaleFactor < 200.0) return 5.0;
            if (scaleFactor < 1000.0) return 10.0;
            if (scaleFactor < 5000.0) return 50.0;
            return 100.0;
        }
    }
}
