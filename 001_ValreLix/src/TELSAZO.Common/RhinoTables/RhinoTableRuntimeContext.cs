// What RhinoTable.Render needs from the document: the table's text style, scale, text looks and role attributes.
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.FileIO;
using TELSAZO.Common.RhinoTables.Graphics;

namespace TELSAZO.Common.RhinoTables
{
    /// <summary>
    /// The defaults keep the base height, regular weight and the dimension style's font, because
    /// Look sets a font only when FontName is given.
    /// </summary>
    public class TextStyleSpec
    {
        public double HeightMultiplier { get; set; } = 1.0;
        public bool Bold { get; set; }
        public string? FontName { get; set; }
    }

    public class RhinoTableRuntimeContext
    {
        public enum TableTextRole { Header, Section, Data, TableTitle, TableDescription, SpannedSectionHeader, Body }

        public RhinoDoc Doc { get; init; }
        public File3dm TemplateDoc { get; init; }
        public DimensionStyle DimensionStyle { get; init; }
        /// <summary>
        /// Passed to the cell layout call; the factory sets it from targetScaleForPresets, else
        /// from the spec's ModelScale.
        /// </summary>
        public double ModelScale { get; init; }
        public RhinoTableAttributesResolverBase AttributesResolver { get; init; }
        public DefaultGraphicStyleResolver GraphicStyleResolver { get; init; }
        public Dictionary<TableTextRole, TextStyleSpec> TextStyleOverrides { get; init; }

        // Body and SpannedSectionHeader rows take the Data and Section looks.
        public TextStyleSpec GetTextStyle(TableTextRole role)
        {
            // The mapping happens before the lookup, so an override keyed Body or
            // SpannedSectionHeader is never reached; key it Data or Section instead.
            role = role == TableTextRole.Body ? TableTextRole.Data : role == TableTextRole.SpannedSectionHeader ? TableTextRole.Section : role;
            // A null override dictionary or a missing key falls back to the graphic style
            // resolver.
            return TextStyleOverrides != null && TextStyleOverrides.TryGetValue(role, out TextStyleSpec style) ? style : GraphicStyleResolver.GetTextStyle(role);
        }
    }
}
