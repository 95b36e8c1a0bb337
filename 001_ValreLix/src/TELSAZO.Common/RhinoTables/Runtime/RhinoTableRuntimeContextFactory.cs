// Builds the runtime context of a table render from the document and the caller's choices.
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.FileIO;
using TELSAZO.Common.RhinoTables.Graphics;

namespace TELSAZO.Common.RhinoTables.Runtime
{
    public static class RhinoTableRuntimeContextFactory
    {
        // The table's text style is a copy of the named (or given) style at the spec's base font size.
        // layerOptions, when given, are the options the attributes resolver works with.
        public static RhinoTableRuntimeContext Create(
            RhinoDoc doc,
            RhinoTableSpec spec,
            DefaultGraphicStyleResolver graphicStyleResolver,
            IImageAssetResolver imageAssetResolver,
            File3dm templateDoc,
            IRhinoTableAssetWorkspace workspace,
            object? advancedOptions,
            DimensionStyle? dimensionStyleOverrides,
            Dictionary<RhinoTableRuntimeContext.TableTextRole, TextStyleSpec>? textStyleOverrides,
            double? targetScaleForPresets,
            string? dimensionStyleName,
            RhinoTableAttributesResolverBase externalAttributesProvider,
            RhinoTableLayerOptions? layerOptions)
        {
            DimensionStyle style = (dimensionStyleOverrides ?? doc.DimStyles.FindName(dimensionStyleName) ?? doc.DimStyles.Current).Duplicate();
            style.TextHeight = spec.BaseFontSizePaperUnits;
            if (layerOptions != null)
                externalAttributesProvider.Options = layerOptions;
            return new RhinoTableRuntimeContext
            {
                Doc = doc,
                TemplateDoc = templateDoc,
                DimensionStyle = style,
                ModelScale = targetScaleForPresets ?? spec.ModelScale,
                AttributesResolver = externalAttributesProvider,
                GraphicStyleResolver = graphicStyleResolver,
                TextStyleOverrides = textStyleOverrides
            };
        }
    }
}
