/*
 * Pack-specific rules for table graphics drawn into a Rhino document. For each graphic role they
 * choose the layer path and the default color and material sources. Layer paths come from Options,
 * either as an exact per-role path or as the root path plus a fixed child name.
 */
using Rhino;
using Rhino.DocObjects;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Common.RhinoTables.Graphics;
using DRectangle = Eto.Drawing.Rectangle;


namespace TELSAZO.Pack.RhinoTables
{
    internal sealed class PackRhinoTableAttributesResolver : TELSAZO.Common.RhinoTables.Graphics.RhinoTableAttributesResolverBase
    {
        public string RootLayerPath { get; set; } = "";

        public PackRhinoTableAttributesResolver(RhinoDoc doc, RhinoTableLayerOptions? options = null)
            : base(doc, options) { }

        protected override void ApplyDefaultSources(RhinoTableGraphicRole role, ObjectAttributes atts)
        {
            // Color is taken from the layer for every role, including images.
            atts.ColorSource = ObjectColorSource.ColorFromLayer;

            // Image graphics return before the material source is set, so they keep their own
            // bitmap material, while all other roles take their material from the layer.
            if (role == RhinoTableGraphicRole.Image)
                return; // keep raw image bitmap; don't force layer material source

            atts.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
        }

        /// <summary>
        /// An exact, non-blank per-role path wins and is trimmed. Otherwise "::" (Rhino's sub-layer
        /// separator) joins the root and a child name. For example, root "Tables" and the Grid role
        /// give "Tables::Grid", and the debug bound roles nest one level deeper under "Debug". Any
        /// role not listed goes to "::Misc".
        /// </summary>
        protected override string BuildLayerPath(RhinoTableGraphicRole role)
        {
            // If caller gave an exact layer path, use it.
            if (Options.RoleLayerPaths.TryGetValue(role, out var exact) && !string.IsNullOrWhiteSpace(exact))
                return exact.Trim();

            // Otherwise use "root + default child".
            return role switch
            {
                RhinoTableGraphicRole.RowCellText => $"{Options.RootLayerPath}::Text",
                RhinoTableGraphicRole.ColumnHeadingText => $"{Options.RootLayerPath}::TextMuted",
                RhinoTableGraphicRole.Hatch => $"{Options.RootLayerPath}::Hatch",
                RhinoTableGraphicRole.Image => $"{Options.RootLayerPath}::Image",
                RhinoTableGraphicRole.Grid => $"{Options.RootLayerPath}::Grid",
                RhinoTableGraphicRole.Border => $"{Options.RootLayerPath}::Border",
                RhinoTableGraphicRole.Underline => $"{Options.RootLayerPath}::Underline",
                RhinoTableGraphicRole.Debug => $"{Options.RootLayerPath}::Debug",
                RhinoTableGraphicRole.DebugCellBounds => $"{Options.RootLayerPath}::Debug::CellBounds",
                RhinoTableGraphicRole.DebugContentBounds => $"{Options.RootLayerPath}::Debug::ContentBounds",
                _ => $"{Options.RootLayerPath}::Misc"
            };
        }
    }

}
