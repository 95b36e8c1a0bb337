// Graphic roles of a rendered table, and how each role gets its layer and attributes.
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.FileIO;
using TELSAZO.Pack.Extensions;
using TextRole = TELSAZO.Common.RhinoTables.RhinoTableRuntimeContext.TableTextRole;

namespace TELSAZO.Common.RhinoTables.Graphics
{
    /// <summary>
    /// Each role goes through GetAttributes, so a role's layer is whatever BuildLayerPath of the
    /// resolver in use returns for it.
    /// </summary>
    public enum RhinoTableGraphicRole
    {
        Header, HeaderDivider, RowDivider, CellDivider, Underline, OutsideBorder, InsideBorder, Title,
        RowCellText, ColumnHeadingText, Hatch, Image, Grid, Border, Debug, DebugCellBounds, DebugContentBounds
    }

    public class RhinoTableLayerOptions
    {
        /// <summary>
        /// When set, a layer missing from the document is imported from this file before a new one
        /// is created.
        /// </summary>
        public File3dm Archive { get; set; }
        public string RootLayerPath { get; set; } = string.Empty;
        public Dictionary<RhinoTableGraphicRole, string> RoleLayerPaths { get; set; } = new();
    }

    public abstract class RhinoTableAttributesResolverBase
    {
        protected RhinoDoc Doc { get; }
        /// <summary>
        /// The setter is internal so the runtime context factory can swap in the caller's layer
        /// options after the resolver is built.
        /// </summary>
        protected internal RhinoTableLayerOptions Options { get; internal set; }

        protected RhinoTableAttributesResolverBase(RhinoDoc doc, RhinoTableLayerOptions? options)
        {
            Doc = doc;
            // With no options, Archive is null and LayerIndex skips the import step.
            Options = options ?? new RhinoTableLayerOptions();
        }

        // Attributes on the role's layer.
        public ObjectAttributes GetAttributes(RhinoTableGraphicRole role)
        {
            // Colons are trimmed from both ends, so a path such as "::Title" becomes "Title".
            ObjectAttributes atts = Doc.CreateDefaultAttributes();
            atts.LayerIndex = LayerIndex(BuildLayerPath(role).Trim(':'));
            // Runs after the layer is set, so a subclass can set its sources on top of that layer.
            ApplyDefaultSources(role, atts);
            return atts;
        }

        // The layer at a full path: found, imported from Options.Archive, or created under its parent.
        int LayerIndex(string path)
        {
            int index = Doc.Layers.FindByFullPath(path, -1);
            if (index >= 0)
                return index;
            // The match is on the exact FullPath string; a null Archive skips this step.
            Layer source = Options.Archive?.AllLayers.FirstOrDefault(l => l.FullPath == path);
            if (source != null)
                return Doc.Layers.FindOrCreateArchiveLayer(Options.Archive, source.Id).Index;
            string parent = Layer.GetParentName(path);
            // Missing parents are made first by recursion: for "A::B::C" with none present, "A" is
            // added at the root, then "A::B", then "C" under it.
            return Doc.Layers.Add(new Layer { Name = Layer.GetLeafName(path), ParentLayerId = parent.Length == 0 ? System.Guid.Empty : Doc.Layers[LayerIndex(parent)].Id });
        }

        protected abstract void ApplyDefaultSources(RhinoTableGraphicRole role, ObjectAttributes atts);

        protected abstract string BuildLayerPath(RhinoTableGraphicRole role);
    }

    // Text look per role when no override is given: headings and sections bold, sections and title larger.
    public class DefaultGraphicStyleResolver
    {
        /// <summary>
        /// Each call returns a new spec, so callers may change it; Look multiplies the base font
        /// size by HeightMultiplier, so a title at base 2.5 gets height 3.5.
        /// </summary>
        public virtual TextStyleSpec GetTextStyle(TextRole role) => role switch
        {
            TextRole.TableTitle => new TextStyleSpec { HeightMultiplier = 1.4, Bold = true },
            TextRole.Header => new TextStyleSpec { Bold = true },
            TextRole.Section or TextRole.SpannedSectionHeader => new TextStyleSpec { HeightMultiplier = 1.2, Bold = true },
            _ => new TextStyleSpec()
        };
    }
}
