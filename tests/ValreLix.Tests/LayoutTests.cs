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
using TELSAZO.Pack.UI;
using Xunit;
using static TELSAZO.Pack.Data.ObjectQueueAction;

namespace ValreLix.Tests;

/// <summary>Layouts, title blocks, detail labels, the drawing register, key plans and the panel's layout actions.
/// The idle pass stops at the licence check, so these tests call the steps it runs for a queued item.</summary>
public class LayoutTests
{
	const string CoverTitleBlock = "aea65461-9537-3ad7-f037-2ddf8d4c14ad";
	static ValreLixPlugIn PlugIn => TestHost.PlugIn;

	static Queue<ObjectQueueAction> Queue =>
		(Queue<ObjectQueueAction>)typeof(ValreLixPlugIn).GetField("sheet_object_update_queue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PlugIn);

	static bool Queued(object obj, QueueAction action) => Queue.Contains(new ObjectQueueAction(obj, action));

	static T Field<T>(object target, string name) =>
		(T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static).GetValue(target);

	static RhinoDoc Document()
	{
		var doc = TestHost.NewDocument();
		Assert.NotNull(PlugIn.TemplateFileCache);
		Queue.Clear();
		return doc;
	}

	/// <summary>The panel of the active document, with the EULA accepted and the idle queue drained.</summary>
	static EtoMainPanel Panel(RhinoDoc doc)
	{
		Host.RaiseIdle();
		TestHost.AnswerEula(true);
		TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(PlugIn);
		UserQueue.Clear();
		Queue.Clear();
		var panel = Panels.GetPanel<EtoMainPanel>(doc);
		panel.UpdateFilteredDataSource();
		return panel;
	}

	static void Click(EtoMainPanel panel, string handler) => TestHost.Call(panel, handler, panel, EventArgs.Empty);

	/// <summary>The idle pass's steps for a new layout: its title block instance and the default stamp.</summary>
	static RhinoPageView AddLayout(RhinoDoc doc, string name)
	{
		var view = doc.Views.AddPageView(name, 420, 297);
		var title_block = view.GetTitleBlockInstanceDefinition();
		var attributes = doc.CreateDefaultAttributes();
		attributes.ViewportId = view.ActiveViewportID;
		attributes.LayerIndex = doc.Layers.GetTitleBlockLayer().Index;
		var data = view.GetPageViewUserData();
		data.SetStampArchiveInstanceDefinitionId(PlugIn.DocumentSettings.GetDefaultStampInstanceDefinitionId());
		view.SetPageViewUserData(data);
		doc.Objects.AddInstanceObject(title_block.Index, Transform.Identity, attributes);
		view.MainViewport.SetUserString(ObjectStringKeys.ASSOCIATED_LAYOUT_ID, view.ActiveViewportID.ToString());
		return view;
	}

	/// <summary>The idle pass's steps for a duplicated layout: page data, name, number, foreign instances re-pointed.</summary>
	static void AddDuplicate(RhinoPageView view)
	{
		var doc = view.Document;
		var source = (RhinoPageView)doc.Views.Find(Guid.Parse(view.MainViewport.GetUserString(ObjectStringKeys.ASSOCIATED_LAYOUT_ID)));
		var data = source.GetPageViewUserData().Clone();
		data.SetAssociatedInstanceDefinitionId(Guid.Empty);
		data.SetStampArchiveInstanceDefinitionId(PlugIn.DocumentSettings.GetDefaultStampInstanceDefinitionId());
		view.SetPageViewUserData(data);
		view.PageName = source.PageName.IncrementAlphaNumeric();
		view.PageNumber = source.PageNumber + 1;
		var title_block = view.GetTitleBlockInstanceDefinition();
		foreach (var instance in view.FindAllForeignTitleBlockObjectInstances())
			doc.Objects.ReplaceInstanceObject(instance.Id, title_block.Index);
		foreach (var label in view.FindAllForeignLabelObjectInstances())
			foreach (var detail in view.GetDetailViews().Where(d => d.GetDetailPreviousId() == label.GetAssociatedDetailViewObject()?.Id))
			{
				doc.Objects.ReplaceInstanceObject(label.Id, detail.GetLabelInstanceDefinition().Index);
				label.UserDictionary.SetAssociatedDetailViewObjectId(detail.Id);
				detail.SetDetailCurrentId(detail.Id);
			}
	}

	/// <summary>A detail with the idle pass's steps for a new detail: identifier, label block, detail layer.</summary>
	static DetailViewObject AddDetail(RhinoPageView page, string identifier, double x, string type = null, Point3d target = default)
	{
		var detail = page.AddDetailView("Plan " + identifier, new Point2d(x, 50), new Point2d(x + 150, 200), DefinedViewportProjection.Top);
		detail.Viewport.SetCameraTarget(target, true);
		if (type != null) detail.SetDetailType(type);
		detail.SetDetailIdentifier(identifier);
		detail.UpdateLabelInstanceDefinition();
		detail.Attributes.LayerIndex = detail.Document.GetDetailLayer().Index;
		detail.CommitChanges();
		return detail;
	}

	static InstanceObject[] Instances(RhinoPageView page) =>
		page.Document.Objects.OfType<InstanceObject>().Where(o => !o.IsDeleted && o.Attributes.ViewportId == page.MainViewport.Id).ToArray();

	static string[] Nested(InstanceDefinition idef) =>
		idef.GetObjects().OfType<InstanceObject>().Select(o => o.InstanceDefinition.Name).ToArray();

	[Fact]
	public void New_layout_gets_its_title_block_and_the_default_stamp()
	{
		var doc = Document();
		var page = AddLayout(doc, "A-101");

		var instance = Assert.Single(Instances(page));
		Assert.Equal("Generated_TitleBlock_A-101", instance.InstanceDefinition.Name);
		Assert.Equal("Title Block", doc.Layers[instance.Attributes.LayerIndex].Name);
		Assert.Equal(page.ActiveViewportID, instance.InstanceDefinition.GetAssociatedRhinoPageViewId());
		Assert.Equal("Stamp Preliminary", page.GetStampArchiveInstanceDefinition().Name);
	}

	[Fact]
	public void Title_block_refresh_writes_project_layout_and_revision_text_and_fills_the_placeholders()
	{
		var doc = Document();
		PlugIn.DocumentSettings.SetProjectName("Harbour Pavilion");
		var cover = AddLayout(doc, "A-100");
		var sheet = AddLayout(doc, "A-101");
		AddDetail(sheet, "1", 20);
		var data = cover.GetPageViewUserData();
		data.SetTitleblockArchiveInstanceDefinitionId(new Guid(CoverTitleBlock));
		data.SetName("Cover");
		data.SetDrawingRevisionRegistry(new[] { new DrawingRevisionRow { Revision = "B", Date = new DateTime(2026, 3, 1), Drawn = "AL", Comment = "Issue" } });
		cover.SetPageViewUserData(data);

		cover.UpdateTitleBlockInstanceDefinition();
		sheet.UpdateTitleBlockInstanceDefinition();

		var text = Instances(cover).Single().Attributes;
		Assert.Equal("Harbour Pavilion", text.GetUserString(ObjectStringKeys.PROJECT_NAME));
		Assert.Equal(("A-100", "Cover", "1 of 2", "B", "AL", "Issue"), (text.GetUserString(ObjectStringKeys.LAYOUT_NUMBER), text.GetUserString(ObjectStringKeys.LAYOUT_TITLE),
			text.GetUserString(ObjectStringKeys.LAYOUT_TALLY), text.GetUserString("telsazo.pack.rr0_revision"), text.GetUserString(ObjectStringKeys.LAYOUT_DRAWN_BY), text.GetUserString("telsazo.pack.rr0_comment")));
		Assert.Equal(("A-101", "2 of 2"), (Instances(sheet).Single().Attributes.GetUserString(ObjectStringKeys.LAYOUT_NUMBER), Instances(sheet).Single().Attributes.GetUserString(ObjectStringKeys.LAYOUT_TALLY)));
		Assert.Equal(new[] { "Stamp Preliminary", "TOC Drawing Register Placeholder" }, Nested(cover.GetTitleBlockInstanceDefinition()));
		var nested = Nested(sheet.GetTitleBlockInstanceDefinition());
		Assert.Equal(3, nested.Length);
		Assert.Contains("North Arrow", nested);
		Assert.Contains(nested, n => n.StartsWith("Scale bar_"));
	}

	[Fact]
	public void Panel_duplicate_renames_renumbers_and_repoints_title_block_and_label()
	{
		var doc = Document();
		var page = AddLayout(doc, "A-101");
		AddLayout(doc, "B-101");
		var detail = AddDetail(page, "1", 20);
		detail.InsertLabelInstance();
		var panel = Panel(doc);
		var grid = Field<GridView>(panel, "grdLayout");
		grid.SelectRow(0);

		Click(panel, "BtnDuplicate_Click");
		var copy = doc.Views.GetPageViews().Last();
		AddDuplicate(copy);

		Assert.Equal(new[] { "A-101", "A-102", "B-101" }, doc.Views.GetPageViews().Select(p => p.PageName));
		var copied_detail = copy.GetDetailViews().Single();
		var instances = Instances(copy).Where(i => !(i is DetailViewObject)).Select(i => i.InstanceDefinition).ToArray();
		Assert.Contains(copy.GetTitleBlockInstanceDefinition(), instances);
		Assert.Contains(copied_detail.GetLabelInstanceDefinition(), instances);
		Assert.DoesNotContain(page.GetTitleBlockInstanceDefinition(), instances);
		Assert.DoesNotContain(detail.GetLabelInstanceDefinition(), instances);
		Assert.Equal(copied_detail.Id, copied_detail.GetDetailCurrentId());
	}

	[Fact]
	public void Detail_gets_a_label_block_and_the_detail_layer_and_a_rename_updates_its_label()
	{
		var doc = Document();
		var page = AddLayout(doc, "A-101");
		var detail = AddDetail(page, "3", 20);
		detail.InsertLabelInstance();
		Assert.True(Queued(detail, QueueAction.Add));
		Assert.Equal("Detail", doc.Layers[detail.Attributes.LayerIndex].Name);
		var label = detail.GetLabelInstanceDefinition();
		Assert.Equal("Generated_ReportLabel_A-101/3", label.Name);
		Assert.Contains(label.GetObjects(), o => (o.Geometry as TextEntity)?.PlainText.Contains("telsazo.pack.detail_title") == true);

		var attributes = detail.Attributes.Duplicate();
		attributes.Name = "Ground Floor";
		doc.Objects.ModifyAttributes(detail, attributes, true);
		detail = (DetailViewObject)doc.Objects.FindId(detail.Id);
		Assert.True(Queued(detail, QueueAction.Update));
		detail.UpdateLabelInstanceDefinition();

		var text = Assert.Single(label.GetReferences(0)).Attributes;
		Assert.Equal(("3", "Ground Floor", "1:1"), (text.GetUserString(ObjectStringKeys.DETAIL_LABEL_NUMBER), text.GetUserString(ObjectStringKeys.DETAIL_LABEL_NAME), text.GetUserString(ObjectStringKeys.DETAIL_LABEL_SCALE)));
	}

	[Fact]
	public void Drawing_register_lists_the_layouts_on_the_register_layers()
	{
		var doc = Document();
		var cover = AddLayout(doc, "A-100");
		var plan = AddLayout(doc, "A-101");
		var data = plan.GetPageViewUserData();
		data.SetName("Ground floor plan");
		plan.SetPageViewUserData(data);
		data = cover.GetPageViewUserData();
		data.SetTitleblockArchiveInstanceDefinitionId(new Guid(CoverTitleBlock));
		cover.SetPageViewUserData(data);
		cover.UpdateTitleBlockInstanceDefinition();

		var toc = Assert.Single(doc.InstanceDefinitions.GetAllGeneratedTOCs());
		toc.ReplaceGeometryTOC(doc, PlugIn.DocumentSettings.GetDrawingIdentificationMode());

		var texts = toc.GetObjects().Where(o => o.Geometry is TextEntity).ToLookup(o => doc.Layers[o.Attributes.LayerIndex].Name, o => ((TextEntity)o.Geometry).PlainText);
		Assert.Equal(new[] { "Table Border", "Table Text" }, texts.Select(g => g.Key).OrderBy(k => k));
		var rows = texts["Table Text"].ToList();
		Assert.True(rows.IndexOf("DWG") >= 0 && rows.IndexOf("DWG") < rows.IndexOf("A-100") && rows.IndexOf("A-100") < rows.IndexOf("A-101") && rows.IndexOf("A-101") + 1 == rows.IndexOf("Ground floor plan"));
		Assert.Contains(toc.GetObjects(), o => o.Geometry is Curve && doc.Layers[o.Attributes.LayerIndex].Name == "Table Underline");
	}

	[Fact]
	public void Refresh_enqueues_the_selected_layouts()
	{
		var doc = Document();
		var first = AddLayout(doc, "A-101");
		var second = AddLayout(doc, "A-102");
		var panel = Panel(doc);
		var grid = Field<GridView>(panel, "grdLayout");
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
		Assert.Equal(("L001", 420.0, 297.0), (first.PageName, first.PageWidth, first.PageHeight));
		Click(panel, "BtnAdd_Click");
		grid.UnselectAll();
		grid.SelectRow(0);
		Click(panel, "BtnAdd_Click");

		Assert.Equal(new[] { "L001", "L002", "L002" }, doc.Views.GetPageViews().Select(p => p.PageName));
		Assert.Same(doc.Views.ActiveView, doc.Views.GetPageViews()[1]);
	}

	[Fact]
	public void Panel_sorts_layouts_by_name()
	{
		var doc = Document();
		AddLayout(doc, "B-101");
		AddLayout(doc, "A-101");

		Click(Panel(doc), "BtnSort_Click");

		Assert.Equal(new[] { "A-101", "B-101" }, doc.Views.GetPageViews().Select(p => p.PageName));
	}

	[Fact]
	public void Grid_toggles_set_in_pack_and_show_north_and_refresh_drops_the_north_arrow()
	{
		var doc = Document();
		AddLayout(doc, "A-101");
		var page = AddLayout(doc, "A-102");
		var grid = Field<GridView>(Panel(doc), "grdLayout");
		bool print = page.GetPrint(), north = page.GetShowNorth();

		grid.RaiseCellClick(1, 3);
		grid.RaiseCellClick(1, 4);

		Assert.Equal((!print, !north), (page.GetPrint(), page.GetShowNorth()));
		Assert.True(Queued(page, QueueAction.UpdatePack));
		Assert.True(Queued(page, QueueAction.Update));
		page.UpdateTitleBlockInstanceDefinition();
		Assert.Equal(north ? new[] { "Stamp Preliminary" } : new[] { "Stamp Preliminary", "North Arrow" }, Nested(page.GetTitleBlockInstanceDefinition()));
	}

	[Fact]
	public void Selecting_a_row_activates_its_layout_and_the_panel_follows_the_active_document()
	{
		var doc = Document();
		AddLayout(doc, "A-101");
		var page = AddLayout(doc, "A-102");
		doc.Views.ActiveView = doc.Views.GetStandardRhinoViews()[0];
		var panel = Panel(doc);
		var grid = Field<GridView>(panel, "grdLayout");

		grid.SelectRow(1);
		Assert.Same(page, doc.Views.ActiveView);
		Assert.True(page.PageIsActive);

		var other = Document();
		Assert.Same(other, Field<RhinoDoc>(panel, "doc"));
		Assert.Empty(grid.DataStore);
		RhinoDoc.ActiveDoc = doc;
		Assert.Equal(new[] { "A-101", "A-102" }, grid.DataStore.Cast<TELSAZO.Pack.ViewModels.RhinoPageViewViewModel>().Select(r => r.PageName));
	}

	[Fact]
	public void Edit_layouts_keeps_varying_fields_adds_and_deletes_revisions_and_applies_project_details()
	{
		var doc = Document();
		var first = AddLayout(doc, "A-101");
		var second = AddLayout(doc, "A-102");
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
			foreach (var code in new[] { "C", "D" })
			{
				Field<TextBox>(edit, "tbxRevisionCode").Text = code;
				Field<ComboBox>(edit, "cbxDrawingRegisterComment").Text = "ISSUE";
				Field<Button>(edit, "btnAddRevisionRow").PerformClick();
			}
			var register = Field<GridView>(edit, "grdDrawingRegister");
			var cell = register.Columns[0].DataCell;
			var delete = Field<Command>(cell, "cmd");
			delete.CommandParameter = new CellEventArgs(register, cell, 0, 0, register.DataStore.Cast<object>().First());
			delete.Execute();
			Field<Button>(edit, "btnApply").PerformClick();
		});
		UserQueue.Enqueue(DialogResult.Yes);

		new EtoLayoutEdit(doc, new[] { first, second }).ShowModal();

		Assert.Equal("(varies)", shown_title);
		Assert.Equal(("Plans", "Sections"), (first.GetDrawingTitle(), second.GetDrawingTitle()));
		Assert.All(new[] { first, second }, p => Assert.Equal(new[] { "C" }, p.GetDrawingRevisionRegistry().Select(r => r.Revision)));
		Assert.Equal("Harbour Pavilion", PlugIn.DocumentSettings.GetProjectName());
		Assert.True(Queued(first, QueueAction.Update) && Queued(second, QueueAction.Update));
	}

	[Fact]
	public void Match_lines_outline_part_plans_on_the_key_plan_layers_and_replace_earlier_ones()
	{
		var doc = Document();
		var page = AddLayout(doc, "A-101");
		var key = AddLayout(doc, "A-100");
		AddDetail(page, "1", 20, "PART PLAN", new Point3d(0, 0, 0));
		AddDetail(page, "2", 200, "PART PLAN", new Point3d(100, 0, 0));
		var key_plan = AddDetail(key, "1", 20, "KEY PLAN");

		Assert.Equal(Rhino.Commands.Result.Success, TestHost.RunLogic("DLPKGenerateMatchLines", doc));
		Click(Panel(doc), "BtnKeyplan_Click");

		var on = doc.Objects.Where(o => !o.IsDeleted).ToLookup(o => doc.Layers[o.Attributes.LayerIndex].Name);
		Assert.Equal(2, on["Key Plan Outline"].Count());
		var line = Assert.Single(on["Key Plan Match Line"]).Geometry.GetBoundingBox(true);
		Assert.Equal((50.0, 50.0), (line.Min.X, line.Max.X));
		Assert.All(on["Key Plan Outline"], o => Assert.Contains(key_plan.Id, o.Attributes.GetHideInDetailOverrides()));
	}

	[Fact]
	public void Opening_locks_detail_projections_when_the_option_is_on()
	{
		var folder = Directory.CreateTempSubdirectory().FullName;
		var doc = Document();
		AddDetail(AddLayout(doc, "A-101"), "1", 20);
		foreach (var name in new[] { "off.3dm", "on.3dm", "sheets.3dm" })
			Assert.True(doc.Save(Path.Combine(folder, name)));

		PlugIn.Settings.SetLockDetailViewsOnOpen(false);
		Assert.False(RhinoDoc.Open(Path.Combine(folder, "off.3dm")).Views.GetPageViews()[0].GetDetailViews()[0].DetailGeometry.IsProjectionLocked);
		PlugIn.Settings.SetLockDetailViewsOnOpen(true);
		Host.RaiseIdle();
		Assert.True(RhinoDoc.Open(Path.Combine(folder, "on.3dm")).Views.GetPageViews()[0].GetDetailViews()[0].DetailGeometry.IsProjectionLocked);
	}

	[Fact]
	public void Template_blocks_are_kept_from_purging_only_once_the_template_is_detached()
	{
		var doc = Document();
		var page = AddLayout(doc, "A-101");
		page.UpdateTitleBlockInstanceDefinition();
		var stamp = doc.InstanceDefinitions.Find("Stamp Preliminary");

		doc.InstanceDefinitions.Delete(stamp.Index, true, true);
		Assert.True(stamp.IsDeleted);
		doc.InstanceDefinitions.Undelete(stamp.Index);
		PlugIn.DisassociateTemplate();
		doc.InstanceDefinitions.Delete(stamp.Index, true, true);
		Assert.False(stamp.IsDeleted);
	}
}
