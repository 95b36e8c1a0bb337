
/*
 * Classifies a Rhino document's model unit system as imperial, metric or undefined.
 */
using Rhino.Geometry;

namespace TELSAZO.Pack.Utilities
{
    internal static class UnitConversionHelpers
    {
        /// <summary>
        /// A null document and any unit missing from both lists below, such as Microns or None,
        /// give Undefined.
        /// </summary>
        public static MeasurementSystem GetMeasurementSystem(Rhino.RhinoDoc doc)
        {
            if (doc == null) return MeasurementSystem.Undefined;

            // Imperial is tested first, but the two lists share no unit, so this order does not
            // change the result.
            if (IsImperialUnit(doc.ModelUnitSystem))
                return MeasurementSystem.Imperial;
            if (IsMetricUnit(doc.ModelUnitSystem))
                return MeasurementSystem.Metric;

            return MeasurementSystem.Undefined;
        }
        
        /// <summary>
        /// Only these four units count as imperial. Any other value returns false.
        /// </summary>
        public static bool IsImperialUnit(Rhino.UnitSystem u)
        {
            switch (u)
            {
                case Rhino.UnitSystem.Inches:
                case Rhino.UnitSystem.Feet:
                case Rhino.UnitSystem.Miles:
                case Rhino.UnitSystem.Yards:
                   return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Only millimeters through kilometers count as metric. Smaller or larger metric units
        /// return false, so a document using them reads as Undefined.
        /// </summary>
        public static bool IsMetricUnit(Rhino.UnitSystem u)
        {
            switch (u)
            {
                case Rhino.UnitSystem.Millimeters:
                case Rhino.UnitSystem.Centimeters:
                case Rhino.UnitSystem.Meters:
                case Rhino.UnitSystem.Kilometers:
                    return true;
                default:
                    return false;
            }
        }
    }
}
