using System.Drawing;
using System.Runtime.Serialization;
using BELVOVEX.Utility;
using BELVOVEX.Utility.ExtensionMethods;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Xunit;
using Underline = BELVOVEX.Utility.RhinoTable.TableRowUnderline;

namespace ValreLix.Tests;

public class BelvovexUtilityTests
{
	/// <summary>
	/// Every expected width and height in the table tests is derived from this TextHeight of 2, so
	/// changing it shifts all of their numbers.
	/// </summary>
	static readonly DimensionStyle Style = new() { Name = "Table", TextHeight = 2 };

	/// <summary>
	/// Turns jagged string arrays into the nested lists the table code takes; in these tests each
	/// row's first cell is HEADER, COLUMN or DATA.
	/// </summary>
	static List<List<string>> Rows(params string[][] rows) => rows.Select(r => r.ToList()).ToList();

	// padding 1 (horizontal) and 0.5 (vertical), text 2 high (width 2 per character), model scale 1 unless given
	static RhinoTable.TableGeometry Table(RhinoDoc doc, Layer text, Layer images, List<List<string>> rows, Underline underline = Underline.Every, Plane? plane = null, double minWidth = 0, double scale = 1) =>
		RhinoTable.GenerateTableGeometry(doc, text, images, rows, plane ?? Plane.WorldXY, underline, true, 1, 0.5, minWidth, Style, scale, null);

	// left and right edge of each cell text
	static Dictionary<string, (double, double)> TextSpans(RhinoTable.TableGeometry table) =>
		table.Geometry.OfType<TextEntity>().ToDictionary(t => t.PlainText, t => (t.GetBoundingBox(true).Min.X, t.GetBoundingBox(true).Max.X));

	/// <summary>
	/// Writes a blank bitmap of the given pixel size; only its width-to-height ratio matters to the
	/// layout tests, e.g. 40×20 gives an aspect of 2.
	/// </summary>
	static string Png(int width, int height)
	{
		var path = Path.Combine(Path.GetTempPath(), $"cell-{Guid.NewGuid():N}.png");
		using (var bitmap = new Bitmap(width, height))
			bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
		return path;
	}

	/// <summary>
	/// Each call gets its own file, so the four version managers below never share data.
	/// </summary>
	static string VersionFile(string json)
	{
		var path = Path.Combine(Path.GetTempPath(), $"version-{Guid.NewGuid():N}.json");
		File.WriteAllText(path, json);
		return path;
	}

	[Fact]
	public void CheckUpdates_compares_the_published_version_with_the_assembly()
	{
		// Newer, same and older are judged against this assembly version, so the JSON majors and
		// minors are chosen around 1.0.0.0.
		var assembly = typeof(RhinoTable).Assembly; // 1.0.0.0
		var newer = new PlugInVersionManager(VersionFile("{\"major\":1,\"minor\":2,\"build\":0,\"revision\":0,\"url\":\"u\",\"note\":\"n\"}"), assembly);
		Assert.True(newer.CheckUpdates());
		Assert.True(newer.DownloadAvailable);
		Assert.Equal("1.2.0.0", newer.PublishedVersion.Version);

		var same = new PlugInVersionManager(VersionFile("{\"major\":1,\"minor\":0,\"build\":0,\"revision\":0}"), assembly);
		Assert.False(same.CheckUpdates());
		// Status is checked with Contains, so only these phrases are pinned, not the whole
		// message.
		Assert.Contains("up to date", same.Status);

		var older = new PlugInVersionManager(VersionFile("{\"major\":0,\"minor\":9,\"build\":0,\"revision\":0}"), assembly);
		Assert.False(older.CheckUpdates());
		Assert.Contains("ahead", older.Status);

		// A fixed name assumed absent from the temp folder, so loading fails and CheckUpdates
		// reports false.
		var missing = new PlugInVersionManager(Path.Combine(Path.GetTempPath(), "no-such-version.json"), assembly);
		Assert.False(missing.CheckUpdates());
		Assert.Contains("Could not load", missing.Status);
	}

	[Fact]
	public void Table_lays_out_text_and_image_columns_from_the_header_row()
	{
		var doc = RhinoDoc.Create();
		Layer text = doc.FindOrCreateLayer("Schedule", Color.Black), images = doc.FindOrCreateLayer("Schedule images", Color.Black);
		var png = Png(40, 20);
		// Column widths: "Acacia" 6×2 + 2 padding = 14, the image 20 + 2 = 22, "Qty" 3×2 + 2 = 8.
		// The HEADER row adds no height; COLUMN is 2 + 2×0.5 = 3 and DATA 10 + 1 = 11.
		var table = Table(doc, text, images, Rows(
			["HEADER", "Text|Left|Top|0|", "Image|Left|Top|0|", "Text|Right|Top|0|"],
			["COLUMN", "Name", "", "Qty"],
			["DATA", "Acacia", $"{png}|acacia|10|20", "12"]));

		// columns 14 + 22 + 8 wide; rows 3 (text) and 11 (a 20 wide image of aspect 2, plus padding) high
		Assert.Equal((44, 14), (table.Dimensions.TableWidth, table.Dimensions.TableHeight));
		var border = table.Geometry[0].GetBoundingBox(true);
		Assert.Equal((new Point3d(0, -14, 0), new Point3d(44, 0, 0)), (border.Min, border.Max));
		// With Underline.Every there is one line under each sized row, at its bottom edge: -3 and
		// -3 - 11 = -14.
		Assert.Equal([-3, -14], table.Geometry.OfType<LineCurve>().Select(l => l.PointAtStart.Y));
		var texts = table.Geometry.OfType<TextEntity>().ToDictionary(t => t.PlainText, t => t.GetBoundingBox(true));
		Assert.Equal((1, -0.5), (texts["Name"].Min.X, texts["Name"].Max.Y)); // left aligned, inside the padding
		Assert.Equal(new Point3d(43, -3.5, 0), texts["12"].Max); // right aligned in the third column, under the first row
		Assert.Contains(texts.Keys, k => k.StartsWith("GENERATED: "));

		int i = table.Geometry.FindIndex(g => g is Surface);
		var image = table.Geometry[i].GetBoundingBox(true);
		// The image starts after the first column plus padding (14 + 1 = 15) and below the first
		// row plus padding (-3 - 0.5), and is 20 by 10.
		Assert.Equal((new Point3d(15, -13.5, 0), new Point3d(35, -3.5, 0)), (image.Min, image.Max));
		Assert.Equal(images.Index, table.Attributes[i].LayerIndex);
		// The image's material is looked up through the attributes' MaterialIndex; the name and
		// bitmap path come from the cell's second and first fields.
		var material = doc.Materials[table.Attributes[i].MaterialIndex];
		Assert.Equal(("acacia", png), (material.Name, material.BitmapTexture));

		// a given height of 5 that does not fit the aspect: the image is drawn at the height its row was sized for
		var tall = Table(doc, text, images, Rows(["HEADER", "Image|Left|Top|0|"], ["DATA", $"{png}|acacia|5|20"]));
		var drawn = tall.Geometry.First(g => g is Surface).GetBoundingBox(true);
		// A table height of 11 means the row was still sized from the 20-wide image at aspect 2
		// (10 + 1), and the drawn bottom is -11 + 0.5.
		Assert.Equal((11, new Point3d(1, -10.5, 0)), (tall.Dimensions.TableHeight, drawn.Min));
	}

	[Fact]
	public void Table_underline_styles_minimum_width_and_placement_on_the_plane()
	{
		var doc = RhinoDoc.Create();
		var rows = Rows(["HEADER", "Text|Left|Top|0|"], ["COLUMN", "Name"], ["DATA", "Acacia"], ["DATA", "Banksia"]);
		// The counts are matched to Enum.GetValues, which yields values in numeric order; Every
		// gives 3, one per COLUMN and DATA row. Renumbering the enum's members reorders this list.
		Assert.Equal([0, 3, 1, 2], Enum.GetValues<Underline>().Select(u => Table(doc, doc.Layers[0], doc.Layers[0], rows, u).Geometry.OfType<LineCurve>().Count()));

		var plane = Plane.WorldXY;
		plane.Origin = new Point3d(100, 50, 0);
		// The longest text, "Banksia", needs 7×2 + 2 = 16, so a minimum width of 30 stretches the
		// only column.
		var wide = Table(doc, doc.Layers[0], doc.Layers[0], rows, Underline.None, plane, minWidth: 30);
		Assert.Equal(30, wide.Dimensions.TableWidth); // the only column takes up the rest
		// The table grows towards +X and -Y from the plane origin, so its top-right corner is (100
		// + 30, 50).
		Assert.Equal(new Point3d(130, 50, 0), wide.Geometry[0].GetBoundingBox(true).Max);
		// The GENERATED stamp is the last TextEntity in the geometry.
		var stamp = wide.Geometry.OfType<TextEntity>().Last().GetBoundingBox(true);
		Assert.Equal((130, 50 - (wide.Dimensions.TableHeight + 2.8)), (stamp.Max.X, stamp.Max.Y)); // under the table's right edge
	}

	[Fact]
	public void Table_fixed_width_columns_hold_their_wrapped_text_and_padding()
	{
		var doc = RhinoDoc.Create();
		var table = Table(doc, doc.Layers[0], doc.Layers[0], Rows(
			["HEADER", "Text|Left|Top|22|", "Text|Right|Top|22|"],
			["DATA", "Prune after flowering", "Mulch roots well"]));

		// each column is 22 for the text (11 characters a line) plus the padding on both sides
		Assert.Equal(48, table.Dimensions.TableWidth);
		var texts = TextSpans(table);
		// The first wrapped line of each text ("Prune after", "Mulch roots") is exactly 11
		// characters, so both spans fill the full 22; the right-aligned one ends at 48 - 1 = 47.
		Assert.Equal(((1, 23), (25, 47)), (texts["Prune after flowering"], texts["Mulch roots well"]));
	}

	[Fact]
	public void Table_at_a_model_scale_sizes_its_cells_for_the_scaled_texts()
	{
		var doc = RhinoDoc.Create();
		var table = Table(doc, doc.Layers[0], doc.Layers[0], Rows(
			["HEADER", "Text|Left|Top|0|", "Text|Right|Top|0|"],
			["DATA", "Acacia", "12"]), scale: 2);

		// texts 4 high (width 4 per character), padding 2: columns 24 + 4 and 8 + 4 wide
		Assert.Equal(40, table.Dimensions.TableWidth);
		var texts = TextSpans(table);
		// With padding 2, "Acacia" runs from 2 to 2 + 24, and "12" is right-aligned to end at 40 -
		// 2 = 38.
		Assert.Equal(((2, 26), (30, 38)), (texts["Acacia"], texts["12"]));
	}

	[Fact]
	public void Table_block_is_keyed_by_the_table_id_and_updated_in_place()
	{
		var doc = RhinoDoc.Create();
		Layer text = doc.FindOrCreateLayer("Schedule", Color.Black), blocks = doc.FindOrCreateLayer("Schedule blocks", Color.Black);
		var id = Guid.NewGuid();
		RhinoTable.TableGeometry Plants(string name) => Table(doc, text, text, Rows(["HEADER", "Text|Left|Top|0|"], ["DATA", name]));

		var block = RhinoTable.GeneratePersistentDataTableInstance(doc, text, text, blocks, Plants("Acacia"), id, Plane.WorldXY,
			"PLANTS", "Plant schedule", "B", true, Style, 1, new DateTime(2024, 1, 2), new Point3d(100, 50, 0));
		// The block name joins the title and the suffix "B" with underscores; with an empty suffix
		// below, no trailing underscore is added.
		Assert.Equal(("ES_PLANTS_B", "Plant schedule"), (block.Name, block.Description));
		var instance = Assert.Single(block.GetReferences(0));
		Assert.Equal((blocks.Index, new Point3d(100, 50, 0)), (instance.Attributes.LayerIndex, instance.InsertionPoint));
		Assert.Equal(id.ToString(), instance.Attributes.GetUserString(RhinoTable.TableIdentifierKey));
		Assert.Contains(block.GetObjects(), o => o.Geometry is TextEntity { PlainText: var t } && t.Contains("table.title"));

		// The same id with new title, rows and date must rebuild the existing definition instead
		// of adding a second one.
		var again = RhinoTable.GeneratePersistentDataTableInstance(doc, text, text, blocks, Plants("Banksia"), id, Plane.WorldXY,
			"TREES", "Tree schedule", "", false, Style, 1, new DateTime(2025, 3, 4));
		Assert.Same(block, again);
		Assert.Equal(("ES_TREES", 1), (again.Name, doc.InstanceDefinitions.Count(d => !d.IsDeleted)));
		var texts = again.GetObjects().Select(o => (o.Geometry as TextEntity)?.PlainText).ToList();
		Assert.Contains("Banksia", texts);
		Assert.DoesNotContain("Acacia", texts);
		instance = Assert.Single(again.GetReferences(0));
		Assert.Equal("TREES", instance.Attributes.GetUserString(RhinoTable.TableTitleKey));
		// Only the date prefix is pinned; here it is day/month/year.
		Assert.StartsWith("04/03/2025", instance.Attributes.GetUserString(RhinoTable.TableTimestampKey));
	}

	[Fact]
	public void InsertTableGeometry_adds_the_table_as_loose_objects()
	{
		var doc = RhinoDoc.Create();
		var layer = doc.FindOrCreateLayer("Schedule", Color.Black);
		var table = Table(doc, layer, layer, Rows(["HEADER", "Text|Left|Top|0|"], ["DATA", "Acacia"]));
		// New objects are taken from the end of doc.Objects, which relies on the collection
		// listing objects in the order they were added.
		int before = doc.Objects.Count();
		Assert.True(RhinoTable.InsertTableGeometry(doc, table, Plane.WorldXY));
		var added = doc.Objects.Skip(before).ToList();
		// One document object for each piece of table geometry.
		Assert.Equal(table.Length, added.Count);
		Assert.All(added, o => Assert.Equal(layer.Index, o.Attributes.LayerIndex));
		Assert.Contains(added, o => o.Geometry is TextEntity { PlainText: "Acacia" });
	}

	[Fact]
	public void Versions_compare_part_by_part()
	{
		static PlugInVersionInformation V(int major, int minor, int build, int revision) => new() { Major = major, Minor = minor, Build = build, Revision = revision };
		// Major is compared before minor, build and revision, so a larger minor outweighs smaller
		// build and revision.
		Assert.True(V(1, 2, 0, 0) > V(1, 1, 9, 9));
		Assert.True(V(1, 1, 0, 9) < V(1, 1, 1, 0));
		Assert.Equal(0, V(2, 0, 0, 1).CompareTo(V(2, 0, 0, 1)));
		// Null sorts before any version; a value that is not a version info, even a version
		// string, throws.
		Assert.Equal(1, V(0, 0, 0, 0).CompareTo(null));
		Assert.Throws<ArgumentException>(() => V(1, 0, 0, 0).CompareTo("1.0.0.0"));
	}

	[Fact]
	public void LayerStatePersistence_keeps_a_layer_state_through_its_data_contract()
	{
		var doc = RhinoDoc.Create();
		var layer = doc.FindOrCreateLayer("Walls", Color.Red);
		var state = new LayerStatePersistence { Name = layer.Name, Color = layer.Color, PlotColor = Color.Blue, PlotWeight = 0.35, IsVisible = false, IsLocked = true, LinetypeName = "Dashed" };
		var serializer = new DataContractSerializer(typeof(LayerStatePersistence));
		var stream = new MemoryStream();
		serializer.WriteObject(stream, state);
		stream.Position = 0;
		// A full DataContractSerializer round trip; Color values are compared by ToArgb because
		// System.Drawing.Color equality also compares names, which a round trip need not keep.
		var read = (LayerStatePersistence)serializer.ReadObject(stream);
		Assert.Equal(("Walls", Color.Red.ToArgb(), Color.Blue.ToArgb(), 0.35, false, true, "Dashed"),
			(read.Name, read.Color.ToArgb(), read.PlotColor.ToArgb(), read.PlotWeight, read.IsVisible, read.IsLocked, read.LinetypeName));
	}

	[Fact]
	public void Required_styles_come_from_the_template_and_missing_linetypes_are_created()
	{
		var template = new File3dm();
		// The lookup of "ES_DATA_TABLE" below requires this constant to equal that name.
		template.AllDimStyles.Add(new DimensionStyle { Name = RhinoDoc_ExtensionMethods.DEFAULT_DATA_TABLE_STYLE_NAME, TextHeight = 2.5 });
		var guide = new Linetype { Name = "ES_GUIDE" };
		guide.AppendSegment(5, true);
		guide.AppendSegment(2, false);
		template.AllLinetypes.Add(guide);
		var path = Path.Combine(Path.GetTempPath(), $"template-{Guid.NewGuid():N}.3dm");
		Assert.True(template.Write(path, 8));

		var doc = RhinoDoc.Create();
		// The template is read again for each call, so neither call sees what the other did to its
		// File3dm.
		ExtensionBridge.InitialiseRequiredStyles(doc, File3dm.Read(path));
		ExtensionBridge.InitialiseReqiredLineTypes(doc, File3dm.Read(path));
		Assert.Equal(2.5, doc.DimStyles.FindName("ES_DATA_TABLE").TextHeight);
		Assert.Null(doc.DimStyles.FindName("ES_TICK")); // styles come only from the template
		Assert.Equal(2, doc.Linetypes.FindName("ES_GUIDE").SegmentCount);
		// A linetype that the template lacks is still created, with no segments.
		Assert.Equal(0, doc.Linetypes.FindName("ES_MOVEMENT").SegmentCount);

		var plain = RhinoDoc.Create();
		ExtensionBridge.InitialiseRequiredStyles(plain, null);
		ExtensionBridge.InitialiseReqiredLineTypes(plain, null);
		Assert.Null(plain.DimStyles.FindName("ES_DATA_TABLE"));
		// Without a template, no dimension styles are added but eight ES_ linetypes are still
		// created.
		Assert.Equal(8, plain.Linetypes.Count(l => l.Name.StartsWith("ES_")));
	}

	[Fact]
	public void Document_strings_and_FindOrCreateLayer()
	{
		var doc = RhinoDoc.Create();
		doc.SetSurfaceFilePath("/data/site.3dm");
		doc.SetInstanceDefinitionSuffix("B");
		Assert.Equal(("/data/site.3dm", "B"), (doc.GetSurfaceFilePath(), doc.GetInstanceDefinitionSuffix()));
		// The suffix is stored under this exact document string key, which the test pins.
		Assert.Equal("B", doc.Strings.GetValue("au.com.dalvarel.plugin.instance_definition_suffix"));

		var layer = doc.FindOrCreateLayer("Trees", Color.Green);
		Assert.Equal(Color.Green.ToArgb(), layer.Color.ToArgb());
		// An existing layer is returned as is: the new colour is ignored and no second layer is
		// made.
		Assert.Same(layer, doc.FindOrCreateLayer("Trees", Color.Red));
		Assert.Single(doc.Layers, l => l.Name == "Trees");
	}

	[Fact]
	public void ImportDimensionStyle_adds_missing_styles_and_overwrites_only_when_asked()
	{
		var file = new File3dm();
		file.AllDimStyles.Add(new DimensionStyle { Name = "ES_TICK", TextHeight = 3 });
		var doc = RhinoDoc.Create();

		Assert.True(file.ImportDimensionStyle(doc, "ES_TICK", false));
		Assert.Equal(3, doc.DimStyles.FindName("ES_TICK").TextHeight);
		doc.DimStyles.FindName("ES_TICK").TextHeight = 9;
		// Without overwrite, a style already in the document keeps its local edits.
		Assert.True(file.ImportDimensionStyle(doc, "ES_TICK", false));
		Assert.Equal(9, doc.DimStyles.FindName("ES_TICK").TextHeight);
		// The call returns false for the missing name, yet ES_TICK is still overwritten, so one
		// missing name does not stop the others.
		Assert.False(file.ImportDimensionStyle(doc, ["ES_TICK", "ES_NONE"], true)); // one name is not in the file
		Assert.Equal(3, doc.DimStyles.FindName("ES_TICK").TextHeight);
		Assert.Null(doc.DimStyles.FindName("ES_NONE"));
	}

	[Fact]
	public void Block_bounding_box_and_its_user_dictionary_copied_to_the_instances()
	{
		var doc = RhinoDoc.Create();
		int index = doc.InstanceDefinitions.Add("Tree", "", Point3d.Origin,
			[new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 1, 0)), new LineCurve(new Point3d(-2, 3, 0), new Point3d(1, 5, 2))]);
		var block = doc.InstanceDefinitions[index];
		var box = block.GetBoundingBox();
		// The box is the union of both lines' boxes: min (-2, 0, 0) from both starts, max (4, 5,
		// 2) from both ends.
		Assert.Equal((new Point3d(-2, 0, 0), new Point3d(4, 5, 2)), (box.Min, box.Max));

		doc.Objects.AddInstanceObject(index, Transform.Identity);
		doc.Objects.AddInstanceObject(index, Transform.Translation(new Vector3d(10, 0, 0)));
		block.UserDictionary.Set("species", "Acacia");
		block.UserDictionary.Set("height", 12.5);
		var committed = new List<string>();
		// The event is static and shared by all documents, so the handler keeps only this
		// document's changes; the finally block removes it before the test ends.
		EventHandler<RhinoModifyObjectAttributesEventArgs> modified = (_, e) => { if (e.Document == doc) committed.Add(e.NewAttributes.GetUserString("species")); };
		RhinoDoc.ModifyObjectAttributes += modified;
		try { block.CopyUserDictionaryToInstanceObjectsAttributes(true); }
		finally { RhinoDoc.ModifyObjectAttributes -= modified; }
		Assert.Equal(["Acacia", "Acacia"], committed); // the document took both instances' new strings
		// The double 12.5 reaches each instance as the string "12.5".
		Assert.All(block.GetReferences(0), r => Assert.Equal(("Acacia", "12.5"), (r.Attributes.GetUserString("species"), r.Attributes.GetUserString("height"))));
	}

	[Fact]
	public void User_dictionary_copied_without_replacing_keeps_the_instances_own_values()
	{
		var doc = RhinoDoc.Create();
		int index = doc.InstanceDefinitions.Add("Tree", "", Point3d.Origin, [new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 1, 0))]);
		var block = doc.InstanceDefinitions[index];
		var attributes = new ObjectAttributes();
		attributes.SetUserString("species", "Banksia");
		doc.Objects.AddInstanceObject(index, Transform.Identity, attributes);
		block.UserDictionary.Set("species", "Acacia");
		block.UserDictionary.Set("height", 12.5);

		// Without replacing, keys an instance already has keep their values and only missing keys
		// such as height are added.
		block.CopyUserDictionaryToInstanceObjectsAttributes(false);
		var instance = Assert.Single(block.GetReferences(0));
		Assert.Equal(("Banksia", "12.5"), (instance.Attributes.GetUserString("species"), instance.Attributes.GetUserString("height")));
	}
}
