using Rhino;

namespace TELSAZO.Pack.Scalebar
{
    /// <summary>Unit family used to label a scalebar.</summary>
    internal enum ScalebarUnitMode
    {
        Auto,
        Imperial,
        Metric
    }

    /// <summary>How scalebar stops are spaced.</summary>
    internal enum ScalebarStopDistribution
    {
        Exponential
    }

    /// <summary>Chooses display units and the best-fit length of a scalebar.</summary>
    internal interface IScalebarUnitsPolicy
    {
        UnitSystem ComputeDisplayUnits(double scaleFactor, UnitSystem targetUnits, ScalebarRenderOptions opt);
        double ToDisplayValue(double valueInTargetUnits, UnitSystem targetUnits, UnitSystem displayUnits);
        double ComputeBestFit(double fitRawInTargetUnits, double scaleFactor, UnitSystem targetUnits);
    }

    /// <summary>Formats scalebar label values.</summary>
    internal interface IScalebarLabelFormatter
    {
        string FormatValue(double displayValue, UnitSystem displayUnits);
        string FormatValueWithSuffix(double displayValue, UnitSystem displayUnits);
    }
}
