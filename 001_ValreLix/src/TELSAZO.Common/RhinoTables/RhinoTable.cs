// Renders a table spec and its rows to geometry and attributes. The cell layout (column widths, row heights,
// cell texts, row lines, outline) is BELVOVEX.Utility's RhinoTable.GenerateTableGeometry; this adds the title
// and description, the text looks, the underline styles and the layer of each graphic role.
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using TELSAZO.Common.RhinoTables.Graphics;
using BTable = BELVOVEX.Utility.RhinoTable;
using TextRole = TELSAZO.Common.RhinoTables.RhinoTableRuntimeContext.TableTextRole;

namespace TELSAZO.Common.RhinoTables
{
    public class RhinoTableRenderResult
    {
        public List<GeometryBase> Geometry { get; } = new();
        public List<ObjectAttributes> Attributes { get; } = new();
    }

    public static class RhinoTable
    {
        public static RhinoTableRenderResult Render(RhinoTableSpec spec, List<TableRow> rows, RhinoTableRuntimeContext runtime)
        {
            var result = new RhinoTableRenderResult();
            RhinoDoc doc = runtime.Doc;
            List<TableColumn> columns = spec.TableColumns.Where(c => c.IsVisible).ToList();
            string Upper(string s) => spec.ForceUpperCase ? s?.ToUpper() : s;

            // Title above the description, both above the table's top edge (y = 0).
            double y = spec.ChromeGapBeforeTable;
            if (spec.IncludeDescription)
                y += AddChrome(result, runtime, spec, Upper(spec.TableDescription), TextRole.TableDescription, y) + spec.ChromeGapAfterTitle;
            if (spec.IncludeTitle)
                AddChrome(result, runtime, spec, Upper(spec.TableName), TextRole.TableTitle, y);

            // BELVOVEX input: a column-properties row, then one string row per table row (column 0 names the row type).
            var table = new List<List<string>> { Row("HEADER", columns.Select(c => $"Text|{c.HorizontalAlignment}|Top|{(c.WidthMode == ColumnWidthMode.Declared ? c.DeclaredWidth : 0)}|")) };
            var looks = new List<(RhinoTableGraphicRole Role, TextStyleSpec Style)>();
            if (spec.IncludeHeaderRow)
            {
                table.Add(Row("COLUMN", columns.Select(c => Upper(c.DefaultHeaderText))));
                looks.Add((RhinoTableGraphicRole.ColumnHeadingText, runtime.GetTextStyle(TextRole.Header)));
            }
            foreach (TableRow row in rows)
            {
                // A spanning row's text sits in the first column; the rest of the row stays empty.
                table.Add(Row("DATA", columns.Select((c, i) => Upper(CellText(row, row.SpanAllColumns ? (i == 0 ? 0 : -1) : spec.TableColumns.IndexOf(c))))));
                looks.Add((row.Type == RowType.SectionHeader ? RhinoTableGraphicRole.Header : RhinoTableGraphicRole.RowCellText, runtime.GetTextStyle(row.TextRole)));
            }

            Layer layer = doc.Layers[runtime.AttributesResolver.GetAttributes(RhinoTableGraphicRole.RowCellText).LayerIndex];
            BTable.TableGeometry laid = BTable.GenerateTableGeometry(doc, layer, layer, table, Plane.WorldXY, BTable.TableRowUnderline.Every,
                spec.DrawBorder, spec.CellPadding.Horizontal, spec.CellPadding.Vertical, spec.MinTableWidth, runtime.DimensionStyle, runtime.ModelScale, runtime.TemplateDoc);

            // Its output, in order: the outline (if drawn), then per row one text per column and the line under the row,
            // then a timestamp text that is not part of the table.
            int k = 0;
            if (spec.DrawBorder)
                Add(result, laid.Geometry[k++], runtime, RhinoTableGraphicRole.OutsideBorder);
            for (int r = 1; r < table.Count; r++)
            {
                for (int c = 1; c < table[r].Count; c++, k++)
                    if (!string.IsNullOrEmpty(table[r][c]))
                        Add(result, Look((TextEntity)laid.Geometry[k], looks[r - 1].Style, spec), runtime, looks[r - 1].Role);
                RhinoTableGraphicRole? line = UnderlineRole(spec.UnderlineStyle, table[r][0] == "COLUMN", r == table.Count - 1);
                if (line != null)
                {
                    ObjectAttributes atts = Add(result, laid.Geometry[k], runtime, line.Value);
                    if (spec.UnderlineStyle == TableRowUnderline.Dashed && doc.Linetypes.FindName("Dashed") is Linetype dashed)
                    {
                        atts.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                        atts.LinetypeIndex = dashed.Index;
                    }
                }
                k++;
            }
            return result;
        }

        static RhinoTableGraphicRole? UnderlineRole(TableRowUnderline style, bool heading, bool last) =>
            heading ? RhinoTableGraphicRole.HeaderDivider
            : style == TableRowUnderline.Single || (style == TableRowUnderline.FullStrongLine && !last) ? null
            : RhinoTableGraphicRole.Underline;

        static List<string> Row(string type, IEnumerable<string> cells) => cells.Prepend(type).ToList();

        static string CellText(TableRow row, int index) =>
            index >= 0 && index < row.Cells.Count ? (row.Cells[index] as TextCell)?.Text ?? string.Empty : string.Empty;

        // A title or description line whose bottom-left is at (chrome padding, y); returns its height.
        static double AddChrome(RhinoTableRenderResult result, RhinoTableRuntimeContext runtime, RhinoTableSpec spec, string text, TextRole role, double y)
        {
            Plane plane = Plane.WorldXY;
            plane.OriginX = spec.ChromePadding.Horizontal;
            plane.OriginY = y;
            TextEntity t = TextEntity.Create(text ?? string.Empty, plane, runtime.DimensionStyle, false, 0, 0);
            t.Justification = TextJustification.Bottom | TextJustification.Left;
            Add(result, Look(t, runtime.GetTextStyle(role), spec), runtime, RhinoTableGraphicRole.Title);
            return t.TextHeight;
        }

        static TextEntity Look(TextEntity t, TextStyleSpec style, RhinoTableSpec spec)
        {
            t.TextHeight = spec.BaseFontSizePaperUnits * style.HeightMultiplier;
            if (style.FontName != null)
                t.Font = Font.FromQuartetProperties(style.FontName, style.Bold, false);
            t.SetBold(style.Bold);
            return t;
        }

        static ObjectAttributes Add(RhinoTableRenderResult result, GeometryBase geometry, RhinoTableRuntimeContext runtime, RhinoTableGraphicRole role)
        {
            ObjectAttributes atts = runtime.AttributesResolver.GetAttributes(role);
            result.Geometry.Add(geometry);
            result.Attributes.Add(atts);
            return atts;
        }
    }
}
