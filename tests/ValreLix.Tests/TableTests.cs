/*
 * Renders the drawing register's table with the same runtime setup its generator builds, then
 * checks which lines land on which layers. Render maps the header divider, underline and
 * outside-border roles to the document's TOC text, underline and border layers. It creates a
 * runtime context in which most optional services are null and returns the geometry with a
 * matching attributes list. The test changes the underline style and the border flag and counts
 * the curves on each layer.
 */
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Common.RhinoTables.Graphics;
using TELSAZO.Common.RhinoTables.Runtime;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.RhinoTables;
using TELSAZO.Pack.RhinoTables.Builders;
using Xunit;

namespace ValreLix.Tests;

/// <summary>The table engine behind the drawing register, called as the register's generator calls it.</summary>
public class TableTests
{
	static RhinoTableRenderResult Render(RhinoDoc doc, RhinoTableSpec spec, List<TableRow> rows)
	{
		// Each role gets the full path of a TOC layer. If that layer is missing, ?. leaves the
		// path null.
		var layers = new RhinoTableLayerOptions
		{
			Archive = TestHost.PlugIn.TemplateFileCache,
			RoleLayerPaths = new()
			{
				[RhinoTableGraphicRole.HeaderDivider] = doc.Layers.GetTOCTextLayer()?.FullPath,
				[RhinoTableGraphicRole.Underline] = doc.Layers.GetTOCUnderlineLayer()?.FullPath,
				[RhinoTableGraphicRole.OutsideBorder] = doc.Layers.GetTOCBorderLayer()?.FullPath,
			}
		};
		var runtime = RhinoTableRuntimeContextFactory.Create(doc, spec, new DefaultGraphicStyleResolver(), null, layers.Archive, null, null, null,
			null, null, doc.DimStyles.Current.Name, new PackRhinoTableAttributesResolver(doc, null), layers);
		return RhinoTable.Render(spec, rows, runtime);
	}

	[Fact]
	public void Underline_style_chooses_the_lines_under_the_rows_and_the_border_is_drawn_on_request()
	{
		var doc = TestHost.NewDocument();
		doc.Linetypes.Add("Dashed", new[] { 1.0, -1.0 });
		// Two data rows with one text cell each, so a full set of underlines means two lines.
		var rows = new[] { "A-101", "A-102" }.Select(n => new TableRow { Type = RowType.Data, Cells = { new TextCell { Text = n } } }).ToList();
		int text = doc.Layers.GetTOCTextLayer().Index, underline = doc.Layers.GetTOCUnderlineLayer().Index, border = doc.Layers.GetTOCBorderLayer().Index;

		(int Heading, int Under, int Border, bool Dashed, double LastY) Lines(TableRowUnderline style, bool drawBorder)
		{
			var spec = TOCBuilder.BuildDefaultSpec(doc.PageUnitSystem);
			spec.UnderlineStyle = style;
			spec.DrawBorder = drawBorder;
			var result = Render(doc, spec, rows);
			// Geometry and Attributes share indexes, so each item is paired with the attributes at
			// its index before the non-curves are dropped.
			var curves = result.Geometry.Select((g, i) => (Curve: g as Curve, Atts: result.Attributes[i])).Where(c => c.Curve != null).ToList();
			var under = curves.Where(c => c.Atts.LayerIndex == underline).ToList();
			// The tuple holds the heading lines on the text layer, the underline and border
			// counts, and whether every underline uses Dashed (false when there are none). It also
			// holds the lowest underline start Y, which is 0 when there are none.
			return (curves.Count(c => c.Atts.LayerIndex == text), under.Count, curves.Count(c => c.Atts.LayerIndex == border),
				under.Count > 0 && under.All(c => c.Atts.LinetypeIndex == doc.Linetypes.Find("Dashed")), under.Select(c => c.Curve.PointAtStart.Y).DefaultIfEmpty().Min());
		}

		var all = Lines(TableRowUnderline.All, false);
		Assert.Equal((1, 2, 0, false), (all.Heading, all.Under, all.Border, all.Dashed));
		var last = Lines(TableRowUnderline.FullStrongLine, false);
		// FullStrongLine keeps only the bottom underline, at the same lowest Y as the All style.
		Assert.Equal((1, 1, 0, false, all.LastY), last);
		// Single draws no underlines, so LastY falls back to 0.0.
		Assert.Equal((1, 0, 0, false, 0.0), Lines(TableRowUnderline.Single, false));
		var dashed = Lines(TableRowUnderline.Dashed, true);
		// DrawBorder adds one curve on the border layer, and the Dashed style draws both
		// underlines with the added linetype.
		Assert.Equal((1, 2, 1, true), (dashed.Heading, dashed.Under, dashed.Border, dashed.Dashed));
	}
}
