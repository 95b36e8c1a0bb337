using Rhino;

namespace TELSAZO.Pack.Scalebar
{
    /// <summary>
    /// Configures scalebar rendering behavior including unit mode and label suffix display.
    /// </summary>
    internal sealed class ScalebarRenderOptions
    {
        public UnitSystem TargetUnits { get; set; }
        public ScalebarUnitMode UnitMode { get; set; }
        /// <summary>
        /// Defaults to true; the other two properties start at their enum defaults.
        /// </summary>
        public bool OnlyLastLabelHasSuffix { get; set; } = true;
    }
}
