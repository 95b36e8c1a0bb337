/*
 * Exercises the plug-in's layout features through its update queue and its main panel. Tests queue
 * pages or details on the plug-in's private update queue, which Queue reads by reflection, and
 * then call ProcessUpdateQueue to do the work directly. Panel handlers are invoked by name through
 * TestHost.Call, and private controls are fetched by field name with Field. Dialogs are driven by
 * handlers queued on UserQueue before ShowModal. The last tests save and reopen files to check
 * behaviour that runs when a document is opened.
 */
using System.Reflection;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Hosting;
using Rhino.UI;
using TELSAZO.Pack;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.UI;
using Xunit;
using static TELSAZO.Pack.Data.ObjectQueueAction;

namespace ValreLix.Tests;

/// <summary>Layouts, title blocks, detail labels, the drawing register, key plans and the panel's layout actions.
/// The idle pass stops at the licence check, so these tests queue what the gated handlers queue and run the idle
/// pass's work behind that check.</summary>
public class LayoutTests
{
	/// <summary>
	/// Id of a title block archive definition that tests assign to a page instead of its default.
	/// With it, the page's title block nests the drawing register placeholder, as the refresh test
	/// checks.
	/// </summary>
	const string CoverTitleBlock = "aea65461-9537-3ad7-f037-2ddf8d4c14ad";
	static ValreLixPlugIn PlugIn => TestHost.PlugIn;

	/// <summary>
	/// The field is read by its private name and cast to a queue, so renaming it or changing its
	/// type breaks every test here.
	/// </summary>
	static Queue<ObjectQueueAction> Queue =>
		(Queue<ObjectQueueAction>)typeof(ValreLixPlugIn).GetField("sheet_object_update_queue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PlugIn);

	/// <summary>
	/// Builds a new ObjectQueueAction and looks it up with Contains, which uses the type's Equals
	/// and not identity.
	/// </summary>
	static bool Queued(object obj, QueueAction action) => Queue.Contains(new ObjectQueueAction(obj, action));

	/// <summary>
	/// Reads an instance or static non-public field by name; a misspelt name makes GetField return
	/// null and fails at GetValue.
	/// </summary>
	static T Field<T>(object target, string name) =>
		(T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static).GetValue(target);

	static RhinoDoc Document()
	{
		var doc = TestHost.NewDocument();
		Assert.NotNull(PlugIn.TemplateFileCache);
		// Clearing the queue drops entries raised while the document was made, so assertions see
		// only what the test queues.
		Queue.Clear();
		return doc;
	}

	/// <summary>The panel of the active document, with the EULA accepted and the idle queue drained.</summary>
	static EtoMainPanel Panel(RhinoDoc doc)
	{
		Host.RaiseIdle();
		// Accepting the EULA here keeps panel handlers from stopping at the prompt.
		TestHost.AnswerEula(true);
		TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(PlugIn);
		// Dialogs and queue entries left over from the idle pass and the EULA step are cleared.
		UserQueue.Clear();
		Queue.Clear();
		var panel = Panels.GetPanel<EtoMainPanel>(doc);
		// The grid is refreshed so that row selections in the tests match the document's current
		// layouts.
		panel.UpdateFilteredDataSource();
		return panel;
	}

	/// <summary>
	/// Calls the private handler with the panel as sender and empty event arguments, as a click
	/// would.
	/// </summary>
	static void Click(EtoMainPanel panel, string handler) => TestHost.Call(panel, handler, panel, EventArgs.Empty);

	/// <summary>A new detail (the document's add event queues it) and the idle pass's work.</summary>
	static DetailViewObject AddDetail(RhinoPageView page, double x, string type = null, Point3d target = default)
	{
		var detail = page.AddDetailView("Plan", new Point2d(x, 50), new Point2d(x + 150, 200), DefinedViewportProjection.Top);
		// The camera target decides which part of the model the detail shows; the match-line test
		// relies on it.
		detail.Viewport.SetCameraTarget(target, true);
		if (type != null) detail.SetDetailType(type);
		// The queue is processed right away, so the detail is labelled and layered before the
		// caller uses it.
		PlugIn.ProcessUpdateQueue();
		return detail;
	}

	static string UserString(RhinoPageView page, string key) =>
		page.GetTitleBlockInstanceDefinition().GetReferences(0).Single().Attributes.GetUserString(key);

	static InstanceObject[] Instances(RhinoPageView page) =>
		page.Document.Objects.OfType<InstanceObject>().Where(o => !o.IsDeleted && o.Attributes.ViewportId == page.MainViewport.Id).ToArray();

	static string[] Nested(InstanceDefinition idef) =>
		idef.GetObjects().OfType<InstanceObject>().Select(o => o.InstanceDefinition.Name).ToArray();

	[Fact]
	public void Layout_added_in_the_panel_gets_its_filled_title_block_and_the_default_stamp_and_joins_the_register()
	{
		var doc = Document();
		var panel = Panel(doc);
		// The first Add creates the cover; its title block archive is then swapped and the page
		// re-queued.
		Click(panel, "BtnAdd_Click");
		var cover = Assert.Single(doc.Views.GetPageViews());
		var data = cover.GetPageViewUserData();
		data.SetTitleblockArchiveInstanceDefinitionId(new Guid(CoverTitleBlock));
		cover.SetPageViewUserData(data);
		PlugIn.EnqueueUnique(cover, QueueAction.Add);
		PlugIn.ProcessUpdateQueue();

		Click(panel, "BtnAdd_Click");
		var page = doc.Views.GetPageViews().Last();
		PlugIn.EnqueueUnique(page, QueueAction.Add);
		PlugIn.ProcessUpdateQueue();

		var instance = Assert.Single(Instances(page));
		// The second layout is named L002, and its generated title block is named after it.
		Assert.Equal("Generated_TitleBlock_L002", instance.InstanceDefinition.Name);
		Assert.Equal("Title Block", doc.Layers[instance.Attributes.LayerIndex].Name);
		Assert.Equal(page.ActiveViewportID, instance.InstanceDefinition.GetAssociatedRhinoPageViewId());
		Assert.Equal("Stamp Preliminary", page.GetStampArchiveInstanceDefinition().Name);
		Assert.Contains(instance.InstanceDefinition.GetObjects(), o => o.Geometry is TextEntity);
		// The tally counts both layouts: 2 of 2.
		Assert.Equal(("L002", "2 of 2"), (UserString(page, ObjectStringKeys.LAYOUT_NUMBER), UserString(page, ObjectStringKeys.LAYOUT_TALLY)));
		// Exactly one generated drawing register exists, and it lists the new layout.
		var register = Assert.Single(doc.InstanceDefinitions.GetAllGeneratedTOCs()).GetObjects().Select(o => (o.Geometry as TextEntity)?.PlainText);
		Assert.Contains("L002", register);
	}

	[Fact]
	public void Title_block_refresh_writes_project_layout_and_revision_text_and_fills_the_placeholders()
	{
		var doc = Document();
		PlugIn.DocumentSettings.SetProjectName("Harbour Pavilion");
		var cover = TestHost.AddLayout(doc, "A-100");
		var sheet = TestHost.AddLayout(doc, "A-101");
		// Only the sheet gets a detail, so only its title block gains a north arrow and a scale
		// bar.
		AddDetail(sheet, 20);
		var data = cover.GetPageViewUserData();
		data.SetTitleblockArchiveInstanceDefinitionId(new Guid(CoverTitleBlock));
		data.SetName("Cover");
		data.SetDrawingRevisionRegistry(new[] { new DrawingRevisionRow { Revision = "B", Date = new DateTime(2026, 3, 1), Drawn = "AL", Comment = "Issue" } });
		cover.SetPageViewUserData(data);

		// The refresh is called directly, without going through the queue.
		cover.UpdateTitleBlockInstanceDefinition();
		sheet.UpdateTitleBlockInstanceDefinition();

		var text = Instances(cover).Single().Attributes;
		Assert.Equal("Harbour Pavilion", text.GetUserString(ObjectStringKeys.PROJECT_NAME));
		// Project, layout and first-revision values are stored as user strings on the placed title
		// block.
		Assert.Equal(("A-100", "Cover", "1 of 2", "B", "AL", "Issue"), (text.GetUserString(ObjectStringKeys.LAYOUT_NUMBER), text.GetUserString(ObjectStringKeys.LAYOUT_TITLE),
			text.GetUserString(ObjectStringKeys.LAYOUT_TALLY), text.GetUserString("telsazo.pack.rr0_revision"), text.GetUserString(ObjectStringKeys.LAYOUT_DRAWN_BY), text.GetUserString("telsazo.pack.rr0_comment")));
		Assert.Equal(("A-101", "2 of 2"), (Instances(sheet).Single().Attributes.GetUserString(ObjectStringKeys.LAYOUT_NUMBER), Instances(sheet).Single().Attributes.GetUserString(ObjectStringKeys.LAYOUT_TALLY)));
		// The cover nests the stamp and the register placeholder.
		Assert.Equal(new[] { "Stamp Preliminary", "TOC Drawing Register Placeholder" }, Nested(cover.GetTitleBlockInstanceDefinition()));
		var nested = Nested(sheet.GetTitleBlockInstanceDefinition());
		// The sheet nests three blocks: the north arrow, a scale bar and one more.
		Assert.Equal(3, nested.Length);
		Assert.Contains("North Arrow", nested);
		Assert.Contains(nested, n => n.StartsWith("Scale bar_"));
	}

	[Fact]
	public void Panel_duplicate_renames_renumbers_and_repoints_title_block_and_label()
	{
		var doc = Document();
		var page = TestHost.AddLayout(doc, "A-101");
		TestHost.AddLayout(doc, "B-101");
		var detail = AddDetail(page, 20);
		// A label is inserted so that the duplicate has a label to repoint as well as a title
		// block.
		detail.InsertLabelInstance();
		var panel = Panel(doc);
		var grid = Field<GridView>(panel, "grdLayout");
		// Row 0 is A-101, the layout to duplicate.
		grid.SelectRow(0);

		Click(panel, "BtnDuplicate_Click");
		var copy = doc.Views.GetPageViews().Last();
		PlugIn.EnqueueUnique(copy, QueueAction.Add);
		PlugIn.ProcessUpdateQueue();

		// The copy is named A-102 and sits between A-101 and B-101, which makes its tally 2 of 3.
		Assert.Equal(new[] { "A-101", "A-102", "B-101" }, doc.Views.GetPageViews().Select(p => p.PageName));
		var copied_detail = copy.GetDetailViews().Single();
		Assert.Equal(("A-102", "2 of 3"), (UserString(copy, ObjectStringKeys.LAYOUT_NUMBER), UserString(copy, ObjectStringKeys.LAYOUT_TALLY)));
		var instances = Instances(copy).Select(i => i.InstanceDefinition).ToArray();
		Assert.Contains(copy.GetTitleBlockInstanceDefinition(), instances);
		Assert.Contains(copied_detail.GetLabelInstanceDefinition(), instances);
		// The copy's instances point at its own title block and label, not at the original page's.
		Assert.DoesNotContain(page.GetTitleBlockInstanceDefinition(), instances);
		Assert.DoesNotContain(detail.GetLabelInstanceDefinition(), instances);
		// The copied detail's stored current id is its own id.
		Assert.Equal(copied_detail.Id, copied_detail.GetDetailCurrentId());
	}

	[Fact]
	public void Panel_duplicate_repoints_title_block_and_label_while_a_detail_of_the_copy_is_active()
	{
		var doc = Document();
		var page = TestHost.AddLayout(doc, "A-101");
		AddDetail(page, 20).InsertLabelInstance();
		var panel = Panel(doc);
		Field<GridView>(panel, "grdLayout").SelectRow(0);

		Click(panel, "BtnDuplicate_Click");
		var copy = doc.Views.GetPageViews().Last();
		var copied_detail = copy.GetDetailViews().Single();
		// the user works inside the copied detail
		typeof(RhinoPageView).GetField("_activeDetail", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, copied_detail.Id);
		PlugIn.EnqueueUnique(copy, QueueAction.Add);
		PlugIn.ProcessUpdateQueue();

		var instances = Instances(copy).Select(i => i.InstanceDefinition).ToArray();
		Assert.Contains(copy.GetTitleBlockInstanceDefinition(), instances);
		Assert.DoesNotContain(page.GetTitleBlockInstanceDefinition(), instances);
		Assert.Contains(copied_detail.GetLabelInstanceDefinition(), instances);
		// The copy's main viewport carries its own id as the associated layout id.
		Assert.Equal(copy.MainViewport.Id.ToString(), copy.MainViewport.GetUserString(ObjectStringKeys.ASSOCIATED_LAYOUT_ID));
	}

	[Fact]
	public void Detail_gets_a_label_block_and_the_detail_layer_and_a_rename_updates_its_label()
	{
		var doc = Document();
		var page = TestHost.AddLayout(doc, "A-101");
		// The first detail on a page is numbered 1.
		Assert.Equal("1", AddDetail(page, 20).GetDetailIdentifier());
		var detail = AddDetail(page, 200);
		detail.InsertLabelInstance();
		Assert.Equal("Detail", doc.Layers[detail.Attributes.LayerIndex].Name);
		var label = detail.GetLabelInstanceDefinition();
		// The label definition's name joins the page name and the detail's number.
		Assert.Equal("Generated_ReportLabel_A-101/2", label.Name);
		// The label text holds the detail-title field key, which is filled in when the label is
		// placed.
		Assert.Contains(label.GetObjects(), o => (o.Geometry as TextEntity)?.PlainText.Contains("telsazo.pack.detail_title") == true);

		var attributes = detail.Attributes.Duplicate();
		attributes.Name = "Ground Floor";
		// Renaming through ModifyAttributes queues the detail; it is looked up again by id to get
		// the object the table now holds.
		doc.Objects.ModifyAttributes(detail, attributes, true);
		detail = (DetailViewObject)doc.Objects.FindId(detail.Id);
		Assert.True(Queued(detail, QueueAction.Update));
		PlugIn.ProcessUpdateQueue();

		var text = Assert.Single(label.GetReferences(0)).Attributes;
		// After processing, the placed label shows number 2, the new name and scale 1:1.
		Assert.Equal(("2", "Ground Floor", "1:1"), (text.GetUserString(ObjectStringKeys.DETAIL_LABEL_NUMBER), text.GetUserString(ObjectStringKeys.DETAIL_LABEL_NAME), text.GetUserString(ObjectStringKeys.DETAIL_LABEL_SCALE)));

		// labels count on past 9 (and past Z where details are lettered)
		for (var n = 3; n <= 11; n++)
			Assert.Equal(n.ToString(), AddDetail(page, 20).GetDetailIdentifier());
		var lettered = TestHost.AddLayout(doc, "A-102");
		// Once a page's detail is lettered Z, the next letters are AA and then AB.
		AddDetail(lettered, 20).SetDetailIdentifier("Z");
		Assert.Equal(new[] { "AA", "AB" }, new[] { AddDetail(lettered, 200).GetDetailIdentifier(), AddDetail(lettered, 380).GetDetailIdentifier() });
	}

	[Fact]
	public void Label_style_away_from_the_origin_keeps_its_nested_block_and_extends_its_rule_to_its_own_contents()
	{
		var doc = Document();
		var detail = AddDetail(TestHost.AddLayout(doc, "A-101"), 20);
		var blocks = PlugIn.TemplateFileCache.AllInstanceDefinitions;
		// The mark lies at x 100, far from the block origin.
		blocks.Add("Label Mark", "", Point3d.Origin, new[] { new LineCurve(new Point3d(100, 100, 0), new Point3d(100, 110, 0)) }, null);
		var rule = new ObjectAttributes();
		// The rule's attributes carry ExtendToBoundingBox, so the rule is stretched when the label
		// is built.
		rule.UserDictionary.SetDynamicGeometryType(DynamicGeometryType.ExtendToBoundingBox);
		// Label Far nests Label Mark and draws a rule from x 120 to 110.
		blocks.Add("Label Far", "", Point3d.Origin, new GeometryBase[] { new InstanceReferenceGeometry(blocks.FindName("Label Mark").Id, Transform.Identity),
			new LineCurve(new Point3d(120, 105, 0), new Point3d(110, 105, 0)) }, new[] { new ObjectAttributes(), rule });
		detail.SetLabelArchiveInstanceDefinitionId(blocks.FindName("Label Far").Id);
		PlugIn.EnqueueUnique(detail, QueueAction.Update);
		PlugIn.ProcessUpdateQueue();

		var label = detail.GetLabelInstanceDefinition();
		Assert.Equal(new[] { "Label Mark" }, Nested(label));
		var rule_box = label.GetObjects().Select(o => o.Geometry).OfType<Curve>().Single().GetBoundingBox(true);
		// The rule is stretched over the label's own contents: the mark at x 100 and the rule up
		// to x 120 give 100 to 120.
		Assert.Equal((100.0, 120.0), (rule_box.Min.X, rule_box.Max.X));
	}

	[Fact]
	public void Drawing_register_lists_the_layouts_on_the_register_layers()
	{
		var doc = Document();
		var cover = TestHost.AddLayout(doc, "A-100");
		var plan = TestHost.AddLayout(doc, "A-101");
		var data = plan.GetPageViewUserData();
		data.SetName("Ground floor plan");
		plan.SetPageViewUserData(data);
		data = cover.GetPageViewUserData();
		data.SetTitleblockArchiveInstanceDefinitionId(new Guid(CoverTitleBlock));
		cover.SetPageViewUserData(data);
		// The cover is re-queued with the register title block, which places the drawing register.
		PlugIn.EnqueueUnique(cover, QueueAction.Update);
		PlugIn.ProcessUpdateQueue();

		var toc = Assert.Single(doc.InstanceDefinitions.GetAllGeneratedTOCs());

		// The register's texts are grouped by the name of the layer they sit on.
		var texts = toc.GetObjects().Where(o => o.Geometry is TextEntity).ToLookup(o => doc.Layers[o.Attributes.LayerIndex].Name, o => ((TextEntity)o.Geometry).PlainText);
		Assert.Equal(new[] { "Table Border", "Table Text" }, texts.Select(g => g.Key).OrderBy(k => k));
		var rows = texts["Table Text"].ToList();
		// The DWG header comes before A-100, A-100 comes before A-101, and each layout's title
		// follows its number directly.
		Assert.True(rows.IndexOf("DWG") >= 0 && rows.IndexOf("DWG") < rows.IndexOf("A-100") && rows.IndexOf("A-100") < rows.IndexOf("A-101") && rows.IndexOf("A-101") + 1 == rows.IndexOf("Ground floor plan"));
		Assert.Contains(toc.GetObjects(), o => o.Geometry is Curve && doc.Layers[o.Attributes.LayerIndex].Name == "Table Underline");
	}

	[Fact]
	public void Refresh_enqueues_the_selected_layouts()
	{
		var doc = Document();
		var first = TestHost.AddLayout(doc, "A-101");
		var second = TestHost.AddLayout(doc, "A-102");
		var panel = Panel(doc);
		var grid = Field<GridView>(panel, "grdLayout");
		// Both rows are selected, so Refresh must queue both layouts.
		grid.SelectRow(0);
		grid.SelectRow(1);
		Field<Control>(panel, "btnRefresh").Enabled = true; // as with a licence

		Click(panel, "BtnRefresh_Click");

		Assert.True(Queued(first, QueueAction.Update));
		Assert.True(Queued(second, QueueAction.Update));
	}

	[Fact]
	public void Panel_adds_the_first_layout_from_the_template_and_the_next_after_the_selection()
	{
		var doc = Document();
		var panel = Panel(doc);
		var grid = Field<GridView>(panel, "grdLayout");

		Click(panel, "BtnAdd_Click");
		var first = Assert.Single(doc.Views.GetPageViews());
		// The first layout comes from the template: named L001 and 420 by 297 in size.
		Assert.Equal(("L001", 420.0, 297.0), (first.PageName, first.PageWidth, first.PageHeight));
		Click(panel, "BtnAdd_Click");
		grid.UnselectAll();
		grid.SelectRow(0);
		// With L001 selected, the new layout is inserted after it, named L002 again, and becomes
		// the active view at index 1.
		Click(panel, "BtnAdd_Click");

		Assert.Equal(new[] { "L001", "L002", "L002" }, doc.Views.GetPageViews().Select(p => p.PageName));
		Assert.Same(doc.Views.ActiveView, doc.Views.GetPageViews()[1]);
	}

	[Fact]
	public void Panel_sort_renumbers_the_layouts_by_name_in_the_grid_and_the_title_blocks()
	{
		var doc = Document();
		var b = TestHost.AddLayout(doc, "B-101");
		var a = TestHost.AddLayout(doc, "A-101");
		var panel = Panel(doc);

		Click(panel, "BtnSort_Click");
		// The queue is processed after the sort, so the title blocks get the new tallies.
		PlugIn.ProcessUpdateQueue();

		Assert.Equal(new[] { "A-101", "B-101" }, doc.Views.GetPageViews().Select(p => p.PageName));
		Assert.Equal(new[] { "A-101", "B-101" }, Field<GridView>(panel, "grdLayout").DataStore.Cast<TELSAZO.Pack.ViewModels.RhinoPageViewViewModel>().Select(r => r.PageName));
		Assert.Equal(("1 of 2", "2 of 2"), (UserString(a, ObjectStringKeys.LAYOUT_TALLY), UserString(b, ObjectStringKeys.LAYOUT_TALLY)));
	}

	[Fact]
	public void Grid_toggles_set_in_pack_and_show_north_and_refresh_drops_the_north_arrow()
	{
		var doc = Document();
		TestHost.AddLayout(doc, "A-101");
		var page = TestHost.AddLayout(doc, "A-102");
		var grid = Field<GridView>(Panel(doc), "grdLayout");
		bool print = page.GetPrint(), north = page.GetShowNorth();

		// Clicking row 1 in columns 3 and 4 toggles Print and Show North on A-102.
		grid.RaiseCellClick(1, 3);
		grid.RaiseCellClick(1, 4);

		Assert.Equal((!print, !north), (page.GetPrint(), page.GetShowNorth()));
		// The toggles queue both a pack update and a title block update.
		Assert.True(Queued(page, QueueAction.UpdatePack));
		Assert.True(Queued(page, QueueAction.Update));
		PlugIn.ProcessUpdateQueue();
		// The north arrow is nested only when Show North is now on.
		Assert.Equal(north ? new[] { "Stamp Preliminary" } : new[] { "Stamp Preliminary", "North Arrow" }, Nested(page.GetTitleBlockInstanceDefinition()));
	}

	[Fact]
	public void North_arrow_turns_by_each_layouts_own_north_angle_on_every_refresh()
	{
		var doc = Document();
		var turned = TestHost.AddLayout(doc, "A-101");
		var upright = TestHost.AddLayout(doc, "A-102");
		var data = turned.GetPageViewUserData();
		data.SetNorthAngle(90);
		turned.SetPageViewUserData(data);
		// The turned layout is refreshed twice, so the check shows the turn is set afresh each
		// time and does not add up.
		foreach (var page in new[] { turned, turned, upright }) { PlugIn.EnqueueUnique(page, QueueAction.Update); PlugIn.ProcessUpdateQueue(); }

		Transform North(RhinoPageView page) => page.GetTitleBlockInstanceDefinition().GetObjects().OfType<InstanceObject>().Single(o => o.InstanceDefinition.Name == "North Arrow").InstanceXform;
		// After two refreshes a 90-degree north angle gives a first row of 0 and 1, the same as a
		// single turn; the upright layout keeps 1 and 0.
		Assert.Equal((0.0, 1.0), (Math.Round(North(turned).M00, 9), Math.Round(North(turned).M01, 9)));
		Assert.Equal((1.0, 0.0), (Math.Round(North(upright).M00, 9), Math.Round(North(upright).M01, 9)));
	}

	[Fact]
	public void Selecting_a_row_activates_its_layout_and_the_panel_follows_the_active_document()
	{
		var doc = Document();
		TestHost.AddLayout(doc, "A-101");
		var page = TestHost.AddLayout(doc, "A-102");
		// A model view is made active first, so that selecting a row has something to change.
		doc.Views.ActiveView = doc.Views.GetStandardRhinoViews()[0];
		var panel = Panel(doc);
		var grid = Field<GridView>(panel, "grdLayout");

		grid.SelectRow(1);
		Assert.Same(page, doc.Views.ActiveView);
		Assert.True(page.PageIsActive);

		// A new document becomes active, and the panel switches to it and empties its grid.
		var other = Document();
		Assert.Same(other, Field<RhinoDoc>(panel, "doc"));
		Assert.Empty(grid.DataStore);
		// Making the first document active again refills the grid with its layouts.
		RhinoDoc.ActiveDoc = doc;
		Assert.Equal(new[] { "A-101", "A-102" }, grid.DataStore.Cast<TELSAZO.Pack.ViewModels.RhinoPageViewViewModel>().Select(r => r.PageName));

		var own = new EtoMainPanel(doc.RuntimeSerialNumber); // a panel made for this document, as the host makes it
		RhinoDoc.ActiveDoc = other;
		RhinoDoc.ActiveDoc = doc; // back to the document it was made for
		Assert.Same(doc, Field<RhinoDoc>(own, "doc"));
		// Detaching stops the extra panel from following document events after the test.
		own.DetachEvents();
	}

	[Fact]
	public void Edit_layouts_keeps_varying_fields_adds_and_deletes_revisions_and_applies_project_details()
	{
		var doc = Document();
		var first = TestHost.AddLayout(doc, "A-101");
		var second = TestHost.AddLayout(doc, "A-102");
		// The two pages get different titles, so the dialog shows the title as varying.
		foreach (var (page, title) in new[] { (first, "Plans"), (second, "Sections") })
		{
			var data = page.GetPageViewUserData();
			data.SetName(title);
			page.SetPageViewUserData(data);
		}
		string shown_title = null;
		UserQueue.Enqueue((EtoLayoutEdit edit) =>
		{
			shown_title = Field<TextBox>(edit, "tbxDrawingTitle").Text;
			Field<TextBox>(edit, "tbxProjectName").Text = "Harbour Pavilion";
			// Revisions C and D are added to the register, each with an ISSUE comment.
			foreach (var code in new[] { "C", "D" })
			{
				Field<TextBox>(edit, "tbxRevisionCode").Text = code;
				Field<ComboBox>(edit, "cbxDrawingRegisterComment").Text = "ISSUE";
				Field<Button>(edit, "btnAddRevisionRow").PerformClick();
			}
			var register = Field<GridView>(edit, "grdDrawingRegister");
			((LinkButton)((CustomCell)register.Columns[0].DataCell).ShowRows(register)[0]).PerformClick();
			Field<Button>(edit, "btnApply").PerformClick();
		});
		// Yes answers the confirmation raised by Apply.
		UserQueue.Enqueue(DialogResult.Yes);

		new EtoLayoutEdit(doc, new[] { first, second }).ShowModal();

		Assert.Equal("(varies)", shown_title);
		// The titles left as varying are not overwritten.
		Assert.Equal(("Plans", "Sections"), (first.GetDrawingTitle(), second.GetDrawingTitle()));
		Assert.All(new[] { first, second }, p => Assert.Equal(new[] { "C" }, p.GetDrawingRevisionRegistry().Select(r => r.Revision)));
		Assert.Equal("Harbour Pavilion", PlugIn.DocumentSettings.GetProjectName());
		Assert.True(Queued(first, QueueAction.Update) && Queued(second, QueueAction.Update));
	}

	[Fact]
	public void Edit_layouts_applies_the_first_listed_title_block_picked_for_varying_layouts()
	{
		var doc = Document();
		var first = TestHost.AddLayout(doc, "A-101");
		var second = TestHost.AddLayout(doc, "A-102");
		var data = second.GetPageViewUserData();
		data.SetTitleblockArchiveInstanceDefinitionId(new Guid(CoverTitleBlock));
		second.SetPageViewUserData(data);
		UserQueue.Enqueue((EtoLayoutEdit edit) =>
		{
			// Double-clicking the dropdown picks its first listed title block for both layouts.
			Field<DropDown>(edit, "ddTitleBlockTemplate").RaiseMouseDoubleClick();
			Field<Button>(edit, "btnApply").PerformClick();
		});

		new EtoLayoutEdit(doc, new[] { first, second }).ShowModal();

		// Both pages end with the same title block archive as the first page.
		Assert.Equal(first.GetTitleblockArchiveInstanceDefinition().Id, second.GetTitleblockArchiveInstanceDefinition().Id);
	}

	[Fact]
	public void Match_lines_outline_part_plans_on_the_key_plan_layers_and_replace_earlier_ones()
	{
		var doc = Document();
		var page = TestHost.AddLayout(doc, "A-101");
		var key = TestHost.AddLayout(doc, "A-100");
		// Two part plans are targeted 100 apart, at x 0 and x 100.
		AddDetail(page, 20, "PART PLAN", new Point3d(0, 0, 0));
		AddDetail(page, 200, "PART PLAN", new Point3d(100, 0, 0));
		var key_plan = AddDetail(key, 20, "KEY PLAN");

		Assert.Equal(Rhino.Commands.Result.Success, TestHost.RunLogic("DLPKGenerateMatchLines", doc));
		Click(Panel(doc), "BtnKeyplan_Click");

		var on = doc.Objects.Where(o => !o.IsDeleted).ToLookup(o => doc.Layers[o.Attributes.LayerIndex].Name);
		Assert.Equal(2, on["Key Plan Outline"].Count());
		var line = Assert.Single(on["Key Plan Match Line"]).Geometry.GetBoundingBox(true);
		// The match line sits at x 50, halfway between the two part-plan targets.
		Assert.Equal((50.0, 50.0), (line.Min.X, line.Max.X));
		// Each outline is hidden in the key plan detail.
		Assert.All(on["Key Plan Outline"], o => Assert.Contains(key_plan.Id, o.Attributes.GetHideInDetailOverrides()));
	}

	[Fact]
	public void Each_open_locks_the_detail_projections_when_the_option_is_on()
	{
		var folder = Directory.CreateTempSubdirectory().FullName;
		// A plain document is saved first; it is opened between two sheet files below.
		Assert.True(TestHost.NewDocument().Save(Path.Combine(folder, "plain.3dm")));
		var doc = Document();
		var page = TestHost.AddLayout(doc, "A-101");
		AddDetail(page, 20);
		AddDetail(page, 200);
		foreach (var name in new[] { "off.3dm", "on.3dm", "sheets.3dm" }) // the last name stays the open document's
			Assert.True(doc.Save(Path.Combine(folder, name)));
		// Opens a file and returns the details of its first layout.
		DetailViewObject[] Open(string name) => RhinoDoc.Open(Path.Combine(folder, name)).Views.GetPageViews()[0].GetDetailViews();

		PlugIn.Settings.SetLockDetailViewsOnOpen(false);
		Assert.All(Open("off.3dm"), d => Assert.False(d.DetailGeometry.IsProjectionLocked));
		PlugIn.Settings.SetLockDetailViewsOnOpen(true);
		RhinoDoc.Open(Path.Combine(folder, "plain.3dm")); // no idle pass in between, as when a script opens the two
		var details = Open("on.3dm");
		// Both details of the opened file are locked while the option is on.
		Assert.Equal(2, details.Length);
		Assert.All(details, d => Assert.True(d.DetailGeometry.IsProjectionLocked));
	}

	[Fact]
	public void Opened_document_keeps_its_template_blocks_and_layers_from_purging_once_but_not_a_users_block()
	{
		var folder = Directory.CreateTempSubdirectory().FullName;
		var doc = Document();
		TestHost.AddLayout(doc, "A-101");
		doc.InstanceDefinitions.Add("Bench", "", Point3d.Origin, new GeometryBase[] { new LineCurve(Point3d.Origin, new Point3d(900, 0, 0)) });
		foreach (var name in new[] { "first.3dm", "second.3dm", "sheets.3dm" })
			Assert.True(doc.Save(Path.Combine(folder, name)));
		// Opening the first file and then the second leaves the second as the active document.
		RhinoDoc.Open(Path.Combine(folder, "first.3dm"));
		doc = RhinoDoc.Open(Path.Combine(folder, "second.3dm"));
		var title_block = doc.Views.GetPageViews()[0].GetTitleBlockInstanceDefinition();
		var detail_layer = doc.GetDetailLayer();
		var bench = doc.InstanceDefinitions.Find("Bench");

		var text = TestHost.Output(() =>
		{
			// The three deletions run inside Output, so the printed refusals are captured.
			doc.InstanceDefinitions.Delete(title_block.Index, true, true);
			doc.Layers.Delete(detail_layer.Index, true);
			doc.InstanceDefinitions.Delete(bench.Index, true, true);
		});

		// The template's title block and detail layer survive the purge, but the user's Bench
		// block is deleted.
		Assert.Equal((false, false, true), (title_block.IsDeleted, detail_layer.IsDeleted, bench.IsDeleted));
		// Exactly two messages are printed, one for the block and one for the layer.
		Assert.Equal(new[] { Strings.PreventedTemplateBlockPurge, Strings.PreventedTemplateLayerPurge }, text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
		// Once the template link is dropped, the title block can be deleted.
		PlugIn.DisassociateTemplate();
		doc.InstanceDefinitions.Delete(title_block.Index, true, true);
		Assert.True(title_block.IsDeleted);
	}
}
