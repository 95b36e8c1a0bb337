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
		AddLayout(doc, "A-101");
		var data = cover.GetPageViewUserData();
		data.SetTitleblockArchiveInstanceDefinitionId(new Guid(CoverTitleBlock));
		cover.SetPageViewUserData(data);
		cover.UpdateTitleBlockInstanceDefinition();

		var toc = Assert.Single(doc.InstanceDefinitions.GetAllGeneratedTOCs());
		toc.ReplaceGeometryTOC(doc, PlugIn.DocumentSettings.GetDrawingIdentificationMode());

		var texts = toc.GetObjects().Where(o => o.Geometry is TextEntity).ToLookup(o => doc.Layers[o.Attributes.LayerIndex].Name, o => ((TextEntity)o.Geometry).PlainText);
		Assert.Equal(new[] { "Table Border", "Table Text" }, texts.Select(g => g.Key).OrderBy(k => k));
		Assert.Contains("A-100", texts["Table Text"]);
		Assert.Contains("A-101", texts["Table Text"]);
		Assert.Contains("DWG", texts["Table Text"]);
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

		Click(panel, "BtnAdd_Click");
		var first = Assert.Single(doc.Views.GetPageViews());
		Assert.Equal(("L001", 420.0, 297.0), (first.PageName, first.PageWidth, first.PageHeight));

		Click(panel, "BtnAdd_Click");
		Field<GridView>(panel, "grdLayout").UnselectAll();
		Field<GridView>(panel, "grdLayout").SelectRow(0);
		AddLayout(doc, "L010");
		panel.UpdateFilteredDataSource();
		Field<GridView>(panel, "grdLayout").SelectRow(0);
		Click(panel, "BtnAdd_Click");

		Assert.Equal(new[] { "L001", "L002", "L002", "L010" }, doc.Views.GetPageViews().Select(p => p.PageName));
	}
}
