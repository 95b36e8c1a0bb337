/*
 * Runs the plug-in's commands against fresh test documents and checks each command's Result, its
 * console text and the dialogs it raises. Each test builds a document through TestHost and runs
 * one command, either through Host.RunCommand or through the Logic helper, which calls
 * TestHost.RunLogic and captures the printed text. Dialog answers and dialog inspections are
 * queued on UserQueue before the command runs. Afterwards UserQueue.Shown, the list of what was
 * displayed, is compared with the titles the test expects. ConsultantDrawing builds the shared
 * input for the two Prepare-xref tests, and the audit tests build small drawings that each break
 * one standard.
 */
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Hosting;
using TELSAZO.Pack;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.UI;
using Xunit;

namespace ValreLix.Tests;

public class CommandTests
{
	/// <summary>
	/// Returns the console text and passes the command's Result back through the out parameter.
	/// Commands run this way succeed in these tests even though no licence is valid. The same
	/// command reached from the audit wizard's Auto Fix button stops at the licence check, as the
	/// transparency test below shows.
	/// </summary>
	static string Logic(string command, RhinoDoc doc, out Result result) => TestHost.Output(() => TestHost.RunLogic(command, doc), out result);

	/// <summary>
	/// Returns the new layer's index, which On turns into attributes; pass visible false for a
	/// hidden layer.
	/// </summary>
	static int AddLayer(RhinoDoc doc, string name, bool visible = true) => doc.Layers.Add(new Layer { Name = name, IsVisible = visible });

	/// <summary>
	/// Only the layer index is set; every other attribute keeps its default, so colour comes from
	/// the layer.
	/// </summary>
	static ObjectAttributes On(int layer) => new() { LayerIndex = layer };

	[Fact]
	public void About_shows_version_copyright_environment_and_licence_status()
	{
		var doc = TestHost.NewDocument();
		// About is run through Host.RunCommand, and the test still expects Success, so this
		// command is not stopped by the missing licence.
		TestHost.Output(() => Host.RunCommand("DLPKAbout"), out var result);

		Assert.Equal(Result.Success, result);
		var version = TestHost.PlugIn.AssemblyInformationalVersion;
		// The dialog is recorded once, as its type name followed by the plug-in's informational
		// version and the About title.
		Assert.Equal(new[] { $"EtoAbout: {version} {Strings.About}" }, UserQueue.Shown);
		var about = new EtoAbout(doc);
		Assert.Equal(version, about.Version);
		Assert.Contains("TorvaRel", about.Copyright);
		Assert.Contains(System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription, about.ProgramDescription);
		Assert.Contains($"{Strings.AvailableMemory}:", about.ProgramDescription);
		// No licence is activated in tests, so the text reports an invalid licence and ends with
		// the name of one of the registered commands.
		Assert.StartsWith("Invalid License", about.License);
		Assert.Contains(Host.Commands.Keys, name => about.License.EndsWith($" {name}."));
	}

	[Fact]
	public void Eula_command_shows_the_agreement_text()
	{
		var doc = TestHost.NewDocument();
		string rtf = null;
		// The queued handler runs while the EULA dialog is open and reads the RTF of its single
		// rich text area; Single throws if the dialog holds none or several.
		UserQueue.Enqueue((EtoEULA eula) => rtf = eula.Children.OfType<RichTextArea>().Single().Rtf);
		TestHost.Output(() => Host.RunCommand("DLPKEULA"), out var result);

		Assert.Equal(Result.Success, result);
		Assert.Equal(new[] { $"Dialog: {Strings.EULAViewTitle}" }, UserQueue.Shown);
		Assert.StartsWith(@"{\rtf", rtf);
	}

	[Fact]
	public void Factory_reset_restores_the_defaults_of_the_document_measurement_system()
	{
		var settings = TestHost.PlugIn.Settings;
		// The document is in inches, so the reset is expected to pick the imperial template path.
		var doc = TestHost.NewDocument(UnitSystem.Inches);
		// Three settings are moved away from their defaults so that the reset has something to
		// undo.
		settings.SetString(SettingKeys.INSTANCE_DEFINITION_NAME_PREFIX_KEY, "XX_");
		settings.SetString(SettingKeys.TEMPLATE_FILE_PATH_KEY, "/elsewhere/template.3dm");
		settings.SetBool(SettingKeys.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE_KEY, !SettingDefaults.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE);

		var text = Logic("DLPKFactoryReset", doc, out var result);

		Assert.Equal(Result.Success, result);
		Assert.Contains(Strings.SettingsResetMessage, text);
		Assert.Equal(SettingDefaults.INSTANCE_DEFINTITION_NAME_PREFIX, settings.GetString(SettingKeys.INSTANCE_DEFINITION_NAME_PREFIX_KEY));
		Assert.Equal(settings.GetImperialTemplateFilePath(), settings.GetTemplateFilePath());
		Assert.Equal(SettingDefaults.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE, settings.GetBool(SettingKeys.PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE_KEY));

		// A metric document makes the same reset choose the metric template path, so the path
		// follows the units of the document active at reset time.
		doc = TestHost.NewDocument(UnitSystem.Meters);
		Logic("DLPKFactoryReset", doc, out _);
		Assert.Equal(settings.GetMetricTemplateFilePath(), settings.GetTemplateFilePath());
	}

	[Fact]
	public void Lock_all_detail_views_locks_every_detail_and_reports_the_count()
	{
		var doc = TestHost.NewDocument();
		var a = doc.Views.AddPageView("A01");
		var b = doc.Views.AddPageView("A02");
		a.AddDetailView("Plan", new Point2d(10, 10), new Point2d(100, 100), DefinedViewportProjection.Top);
		a.AddDetailView("Section", new Point2d(110, 10), new Point2d(200, 100), DefinedViewportProjection.Front);
		// One detail is locked beforehand and committed, so the command meets a mix of locked and
		// unlocked details.
		var locked = b.AddDetailView("Key", new Point2d(10, 10), new Point2d(50, 50), DefinedViewportProjection.Top);
		locked.DetailGeometry.IsProjectionLocked = true;
		locked.CommitChanges();

		var text = Logic("DLPKLockAllDetailViews", doc, out var result);

		Assert.Equal(Result.Success, result);
		// The first run reports 2 details newly locked and 1 already locked.
		Assert.Contains(string.Format(Strings.LockedDetailViews, 2, 1), text);
		Assert.All(doc.Views.GetPageViews().SelectMany(p => p.GetDetailViews()), d => Assert.True(d.DetailGeometry.IsProjectionLocked));
		// A second run finds nothing to lock: 0 newly locked and all 3 already locked.
		Assert.Contains(string.Format(Strings.LockedDetailViews, 0, 3), Logic("DLPKLockAllDetailViews", doc, out _));
	}

	[Fact]
	public void Set_dynamic_geometry_type_toggles_the_selected_objects_only()
	{
		var doc = TestHost.NewDocument();
		var plain = doc.Objects.FindId(doc.Objects.AddLine(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
		var extended = doc.Objects.FindId(doc.Objects.AddLine(new Point3d(0, 5, 0), new Point3d(10, 5, 0)));
		var unselected = doc.Objects.FindId(doc.Objects.AddLine(new Point3d(0, 9, 0), new Point3d(10, 9, 0)));
		extended.SetDynamicGeometryType(DynamicGeometryType.ExtendToBoundingBox);

		// With nothing selected the command still succeeds and leaves every object unchanged.
		Logic("DLPKSetDynamicGeometryType", doc, out var result);
		Assert.Equal(Result.Success, result);
		Assert.Equal(DynamicGeometryType.Undefined, plain.GetDynamicGeometryType());

		plain.Select(true);
		extended.Select(true);
		// Both selected lines toggle: Undefined becomes ExtendToBoundingBox, ExtendToBoundingBox
		// becomes Undefined, and the unselected line keeps its type.
		var text = Logic("DLPKSetDynamicGeometryType", doc, out result);

		Assert.Equal(Result.Success, result);
		Assert.Equal(DynamicGeometryType.ExtendToBoundingBox, plain.GetDynamicGeometryType());
		Assert.Equal(DynamicGeometryType.Undefined, extended.GetDynamicGeometryType());
		Assert.Equal(DynamicGeometryType.Undefined, unselected.GetDynamicGeometryType());
		Assert.Contains("Setting to: ExtendToBoundingBox", text);
	}

	[Fact]
	public void Repair_re_adds_referenced_annotation_styles_with_their_name_and_id()
	{
		var doc = TestHost.NewDocument();
		// The second argument of DimStyles.Add marks the style as a reference style, so ES_LINKED
		// is linked and ES_LOCAL is not.
		var linked = doc.DimStyles[doc.DimStyles.Add(new DimensionStyle { Name = "ES_LINKED", TextHeight = 3.5 }, true)];
		doc.DimStyles.Add(new DimensionStyle { Name = "ES_LOCAL" }, false);
		var id = linked.Id;

		var text = Logic("DLPKRepair", doc, out var result);

		Assert.Equal(Result.Success, result);
		var repaired = doc.DimStyles.FindName("ES_LINKED");
		// The repaired style keeps the old Id and text height but is no longer a reference, and
		// the old table entry is deleted.
		Assert.Equal(id, repaired.Id);
		Assert.False(repaired.IsReference);
		Assert.Equal(3.5, repaired.TextHeight);
		Assert.True(linked.IsDeleted);
		Assert.Contains($"ES_LINKED - {Strings.SetToActive}.", text);
		// Only reference styles are reported, so the local style never appears in the text.
		Assert.DoesNotContain("ES_LOCAL", text);
	}

	[Fact]
	public void License_manager_hands_the_key_to_the_licence_service_and_shows_its_refusal()
	{
		var doc = TestHost.NewDocument();
		string message = null;
		bool? activateWithShortKey = null;
		// The handler types a three-character key and records whether Activate is enabled. It then
		// types a full-length key, clicks Activate and reads the label that shows the refusal.
		UserQueue.Enqueue((EtoLicenseManager dialog) =>
		{
			var key = dialog.Children.OfType<MaskedTextBox>().Single();
			var activate = dialog.Children.OfType<Button>().Single(b => b.Text == Strings.Activate);
			key.Text = "abc";
			activateWithShortKey = activate.Enabled;
			key.Text = "abcd-1234-efgh-5678";
			activate.PerformClick();
			message = dialog.Children.OfType<Label>().Single(l => l.Text == Strings.LicenseSpringLicenseSpringException).Text;
		});

		Logic("DLPKLicenseManager", doc, out var result);

		Assert.Equal(Result.Success, result);
		// Activate stays disabled while the key is too short.
		Assert.False(activateWithShortKey);
		Assert.Equal(Strings.LicenseSpringLicenseSpringException, message);
		// The refusal is shown both in the dialog's label and in a message box, and licensing
		// stays invalid afterwards.
		Assert.Contains($"MessageBox: {Strings.Message}: {Strings.LicenseSpringLicenseSpringException}", UserQueue.Shown);
		Assert.False(TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid);
	}

	[Fact]
	public void Audit_passes_a_drawing_on_standard_layers()
	{
		var doc = TestHost.NewDocument();
		// This layer name is in the standard format, so the line on it raises no violation.
		var walls = AddLayer(doc, "L_ARC WALLS_LW");
		doc.Objects.AddLine(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), On(walls));

		var text = Logic("DLPKAudit", doc, out var result);

		Assert.Equal(Result.Success, result);
		Assert.Contains(Strings.AuditSuccessMessage, text);
		// A passing audit only prints its success message and opens no dialog.
		Assert.Empty(UserQueue.Shown);
	}

	[Fact]
	public void Audit_wizard_lists_each_kind_of_violation()
	{
		var doc = TestHost.NewDocument();
		var walls = AddLayer(doc, "L_ARC WALLS_LW");
		var xref = AddLayer(doc, "L_XRF SITE");
		// This layer name is not in the standard format and is expected to appear both as a
		// violation and as a warning.
		AddLayer(doc, "Walls");
		// An alpha of 128 makes the layer's plot colour translucent, which the audit flags as plot
		// transparency.
		doc.Layers[walls].PlotColor = System.Drawing.Color.FromArgb(128, 0, 0, 0);
		// The NaN coordinate makes this polyline a bad object.
		doc.Objects.AddPolyline(new[] { new Point3d(0, 0, 0), new Point3d(double.NaN, 0, 0), new Point3d(5, 5, 0) }, On(walls));
		// A text object on the walls layer is expected to produce the invalid-layer-objects
		// violation.
		doc.Objects.AddText(TextEntity.Create("not a curve", Plane.WorldXY, doc.DimStyles.Current, false, 0, 0), On(walls));
		var site = doc.InstanceDefinitions.Add("Site", "", Point3d.Origin, new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), null);
		// The block instance on the xref layer is moved by 5, so its transform is not the
		// identity.
		doc.Objects.AddInstanceObject(site, Transform.Translation(new Vector3d(5, 0, 0)), On(xref));
		// This line runs along Z, so it is not flat and is expected to produce a warning rather
		// than a violation.
		doc.Objects.AddLine(new Line(new Point3d(0, 0, 0), new Point3d(0, 0, 5)), On(walls));
		doc.Objects.AddPolyline(new[] { new Point3d(1, 0, 0), new Point3d(double.NaN, 1, 0), new Point3d(6, 5, 0) }, On(walls)); // a bad object after the one that is not flat
		StandardsComplianceResult shown = null;
		IEnumerable<object> rows = null;
		UserQueue.Enqueue((EtoAuditWizard wizard) =>
		{
			// The wizard's result field is read directly, and the rows come from its single grid.
			shown = wizard._standards_compliance_result;
			rows = wizard.Children.OfType<GridView>().Single().DataStore.Cast<object>();
		});

		Logic("DLPKAudit", doc, out var result);

		Assert.Equal(Result.Success, result);
		Assert.Equal(new[] { "Dialog: ValreLix Tools Plugin Audit Functions" }, UserQueue.Shown);
		// The grid lists the violations in this order, and the two bad polylines share one record.
		Assert.Equal(new[] { ComplianceViolationCode.BadObjects, ComplianceViolationCode.LayerPlotTransparency, ComplianceViolationCode.InvalidLayerObjects,
			ComplianceViolationCode.ReferenceNotOnIdentity, ComplianceViolationCode.InvalidLayerName },
			rows.Cast<StandardsComplianceRecord>().Select(v => v.ComplianceViolationCode));
		Assert.Contains("Walls not in standard name format", shown.Violations.Last().Message);
		// Both NaN polylines are counted in the first record's message, even though the not-flat
		// line was added between them.
		Assert.Contains("The file contains 2 bad objects!", shown.Violations.First().Message);
		Assert.Equal(new[] { ComplianceViolationCode.GeometryNotFlat, ComplianceViolationCode.InvalidLayerName }, shown.Warnings.Select(w => w.ComplianceViolationCode));
	}

	[Fact]
	public void Fix_layer_plot_transparency_makes_the_flagged_layers_opaque_and_the_audit_wizard_re_audits_clean()
	{
		var doc = TestHost.NewDocument();
		var walls = AddLayer(doc, "L_ARC WALLS_LW");
		var doors = AddLayer(doc, "L_ARC DOORS_LW");
		var notes = AddLayer(doc, "L_ARC NOTES_LW");
		// Walls has alpha 90 and doors has alpha 0, both translucent, while notes at 255 is
		// already opaque.
		doc.Layers[walls].PlotColor = System.Drawing.Color.FromArgb(90, 200, 10, 20);
		doc.Layers[doors].PlotColor = System.Drawing.Color.FromArgb(0, 0, 0, 255);
		doc.Layers[notes].PlotColor = System.Drawing.Color.FromArgb(255, 0, 128, 0);
		// The EULA is accepted and the shown list cleared beforehand, so the audit wizard's dialog
		// is the only one the test meets.
		TestHost.AnswerEula(true);
		TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(TestHost.PlugIn);
		UserQueue.Clear();
		string fix = null, autoFix = null;
		Result result = default;
		ComplianceViolationCode[] before = null, after = null;
		ComplianceViolationCode[] Listed(EtoAuditWizard wizard) =>
			wizard.Children.OfType<GridView>().Single().DataStore.Cast<StandardsComplianceRecord>().Select(v => v.ComplianceViolationCode).ToArray();
		var committed = new List<int>();
		// Records the index of every layer-modified event, to check which layers the fix commits
		// back to the table.
		EventHandler<Rhino.DocObjects.Tables.LayerTableEventArgs> modified = (_, e) => { if (e.EventType == Rhino.DocObjects.Tables.LayerTableEventType.Modified) committed.Add(e.LayerIndex); };
		UserQueue.Enqueue((EtoAuditWizard wizard) =>
		{
			before = Listed(wizard);
			// The handler is attached only around the fix command, so the wizard's later re-audit
			// adds no entries.
			RhinoDoc.LayerTableEvent += modified;
			fix = Logic("WTFixLayerPlotTransparency", doc, out result);
			RhinoDoc.LayerTableEvent -= modified;
			// Auto Fix reaches the command, whose licence check refuses, then the wizard audits the document again
			autoFix = TestHost.Output(() => wizard.Children.OfType<Button>().Single(b => b.Text == "Auto Fix").PerformClick());
			after = Listed(wizard);
		});

		// The audit command opens the wizard, and the handler queued above does all its steps
		// while the wizard is still open.
		Logic("DLPKAudit", doc, out _);

		Assert.Equal(Result.Success, result);
		// Two layers are fixed, walls and doors; notes was already opaque.
		Assert.Contains(string.Format(Strings.FixedLayerPlotTransparency, 2), fix);
		// Each plot colour keeps its RGB values and loses only its alpha.
		Assert.Equal(new[] { System.Drawing.Color.FromArgb(200, 10, 20), System.Drawing.Color.FromArgb(0, 0, 255), System.Drawing.Color.FromArgb(0, 128, 0) },
			new[] { walls, doors, notes }.Select(i => doc.Layers[i].PlotColor));
		// the changed layers are handed back to the layer table, as Rhino needs for them to reach the document
		Assert.Equal(new[] { walls, doors }, committed);
		Assert.Contains(ComplianceViolationCode.LayerPlotTransparency, before);
		Assert.Contains(Strings.LicenseNotValid, autoFix);
		// After Auto Fix is refused, the wizard's re-audit no longer lists transparency, because
		// the fix command already made the layers opaque.
		Assert.DoesNotContain(ComplianceViolationCode.LayerPlotTransparency, after);
	}

	[Fact]
	public void Rebuild_replaces_the_generated_title_blocks_of_every_layout()
	{
		var doc = TestHost.NewDocument();
		// Reading the cache ensures a template is loaded, which the rebuild needs.
		Assert.NotNull(TestHost.PlugIn.TemplateFileCache);
		var pages = new[] { TestHost.AddLayout(doc, "A01"), TestHost.AddLayout(doc, "A02") };
		var old = pages.Select(p => p.GetTitleBlockInstanceDefinition()).ToList();
		// All other block definitions are kept aside to check that the rebuild deletes only the
		// title blocks.
		var others = doc.InstanceDefinitions.GetList(true).Except(old).ToList();

		var text = Logic("DLPKRebuild", doc, out var result);

		Assert.Equal(Result.Success, result);
		// The message reports 2 scale bars rebuilt across 2 layouts.
		Assert.Contains($"{Strings.Scalebar}: 2 rebuilt across 2 layouts.", text);
		Assert.All(old, d => Assert.True(d.IsDeleted));
		Assert.All(others, d => Assert.False(d.IsDeleted));
		foreach (var page in pages)
		{
			var titleBlock = page.GetTitleBlockInstanceDefinition();
			Assert.DoesNotContain(titleBlock, old);
			// The new title block holds as many objects as the one it replaces on the same page.
			Assert.Equal(old[Array.IndexOf(pages, page)].ObjectCount, titleBlock.ObjectCount);
			// Each new title block is placed exactly once, in the page's viewport and on the title
			// block layer.
			var placed = Assert.Single(titleBlock.GetReferences(0));
			Assert.Equal(page.ActiveViewportID, placed.Attributes.ViewportId);
			Assert.Equal(doc.Layers.GetTitleBlockLayer().Index, placed.Attributes.LayerIndex);
		}
	}

	[Fact]
	public void Rebuild_needs_a_template()
	{
		var doc = TestHost.NewDocument();
		// The template link is dropped and the template path points at a file that does not exist.
		TestHost.PlugIn.DisassociateTemplate();
		TestHost.PlugIn.DocumentSettings.SetTemplateFilePath(Path.Combine(Path.GetTempPath(), "no-such-template.3dm"));

		var text = Logic("DLPKRebuild", doc, out var result);

		// The command cancels, prints the invalid-template message and shows a template-not-found
		// warning.
		Assert.Equal(Result.Cancel, result);
		Assert.Contains(Strings.InvalidTemplate, text);
		Assert.Contains(UserQueue.Shown, s => s.Contains(Strings.TemplateFileNotFoundWarning));
	}

	/// <summary>A consultant's drawing in inches: nested, lower-case, hidden and empty layers, a duplicate line, a block, a text and a layout.</summary>
	static RhinoDoc ConsultantDrawing()
	{
		// Inches differ from the template's millimetres, so Prepare xref raises a units mismatch
		// on this drawing.
		var doc = TestHost.NewDocument(UnitSystem.Inches);
		Assert.NotNull(TestHost.PlugIn.TemplateFileCache);
		var walls = AddLayer(doc, "Walls");
		// Inner is nested under Walls, so flattening has something to flatten.
		var inner = doc.Layers.Add(new Layer { Name = "Inner", ParentLayerId = doc.Layers[walls].Id });
		var doors = AddLayer(doc, "doors");
		var notes = AddLayer(doc, "Notes");
		AddLayer(doc, "Hidden", false);
		AddLayer(doc, "Empty");
		doc.Objects.AddLine(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), On(inner));
		// This line repeats the previous one exactly and is the duplicate that DeleteDuplicates
		// removes.
		doc.Objects.AddLine(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), On(inner));
		// This line takes its colour from the object, so ObjectsByLayer has something to change.
		doc.Objects.AddLine(new Line(new Point3d(0, 2, 0), new Point3d(2, 2, 0)), new ObjectAttributes { LayerIndex = inner, ColorSource = ObjectColorSource.ColorFromObject });
		var door = doc.InstanceDefinitions.Add("Door", "", Point3d.Origin, new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), null);
		doc.Objects.AddInstanceObject(door, Transform.Translation(new Vector3d(3, 0, 0)), On(doors));
		doc.Objects.AddText(TextEntity.Create("NOTE", Plane.WorldXY, doc.DimStyles.Current, false, 0, 0), On(notes));
		doc.Views.AddPageView("A01");
		return doc;
	}

	[Fact]
	public void Prepare_xref_converts_a_consultant_drawing()
	{
		var doc = ConsultantDrawing();
		doc.Objects.OfType<TextObject>().Single().Select(true); // left selected by the user: not a duplicate, so it stays
		// Scripted command-line input of option names and values; the final empty string ends the
		// option prompt.
		Host.EnqueueInput("LayerPrefix", "XR", "FlattenLayers=Yes", "UpperCaseLayers=Yes", "ExplodeBlocks=Yes", "ForceBlockLayer=Yes", "Purge=Yes",
			"ObjectsByLayer=Yes", "DeleteLayouts=Yes", "AnnotationStyle=ES_CONSULTANT", "WYSIWYG=Yes", "DeleteDuplicates=Yes",
			"LayerPrintColour", "0,0,255", "OverridePrintColour=Yes", "OverridePrintWidth=Yes", "");
		// Three Yes answers, one for each message box listed in the assertion below.
		for (var i = 0; i < 3; i++) UserQueue.Enqueue(DialogResult.Yes);

		Logic("DLPKPrepareXREF", doc, out var result);

		Assert.Equal(Result.Success, result);
		Assert.Equal(new[] { $"MessageBox: {Strings.Warning}: {Strings.DestructiveOperationWarning}",
			$"MessageBox: {Strings.Warning}: {string.Format(Strings.ModelUnitsMismatchMessage, UnitSystem.Inches, UnitSystem.Millimeters)}",
			$"MessageBox: {Strings.Question}: {Strings.ModelRequiresScalingQuestion}" }, UserQueue.Shown);
		// Answering Yes to scaling converts the model to millimetres.
		Assert.Equal(UnitSystem.Millimeters, doc.ModelUnitSystem);
		var layers = doc.Layers.Where(l => !l.IsDeleted).ToList();
		// Flattening turns the nested layer into one top-level name joined by ">", and all names
		// are upper-cased and prefixed.
		Assert.Equal(new[] { "XR_DEFAULT", "XR_WALLS>INNER", "XR_DOORS", "XR_NOTES" }, layers.Select(l => l.FullPath));
		// Every remaining layer gets plot colour 0,0,255 and plot width 0.18.
		Assert.All(layers, l => { Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0, 255), l.PlotColor); Assert.Equal(0.18, l.PlotWeight); });
		Assert.Empty(doc.Views.GetPageViews());
		Assert.Empty(doc.InstanceDefinitions.GetList(true));
		// Purging leaves only the Solid hatch pattern.
		Assert.Equal(new[] { "Solid" }, doc.HatchPatterns.Where(h => !h.IsDeleted).Select(h => h.Name));
		// Every annotation style of the template is imported into the document.
		Assert.All(TestHost.PlugIn.TemplateFileCache.AllDimStyles, s => Assert.NotNull(doc.DimStyles.FindName(s.Name)));

		var objects = doc.Objects.Where(o => !o.IsDeleted).ToList();
		Assert.All(objects, o => Assert.Equal(ObjectColorSource.ColorFromLayer, o.Attributes.ColorSource));
		var curves = objects.Where(o => o.Geometry is Curve).ToList();
		Assert.Equal(new[] { (25.4, 0.0), (50.8, 0.0), (25.4, 76.2) },
			curves.Select(o => (Curve)o.Geometry).Select(c => (Math.Round(c.GetLength(), 6), Math.Round(c.PointAtStart.X, 6))));
		// The exploded door's curve stays on the door's layer, as ForceBlockLayer asks.
		Assert.Equal("XR_DOORS", doc.Layers[curves[2].Attributes.LayerIndex].Name);
		var style = doc.DimStyles.FindName("ES_CONSULTANT");
		Assert.Equal((100.0, 2.0), (style.DimensionScale, style.TextHeight));
		// The text now uses the ES_CONSULTANT style.
		Assert.Equal(style.Id, objects.OfType<AnnotationObjectBase>().Single().AnnotationGeometry.DimensionStyleId);
	}

	[Fact]
	public void Prepare_xref_stops_when_declined_and_runs_only_the_steps_switched_on()
	{
		var doc = ConsultantDrawing();
		// Cancelling at the option prompt ends the command before any message box appears.
		Host.EnqueueInput("_Cancel");
		Assert.Equal(Result.Cancel, TestHost.RunLogic("DLPKPrepareXREF", doc));
		Assert.Empty(UserQueue.Shown);
		// With no answer queued for the destructive-operation warning, the run shows the warning
		// and still ends in Cancel.
		Assert.Equal(Result.Cancel, TestHost.RunLogic("DLPKPrepareXREF", doc));
		Assert.Equal(new[] { $"MessageBox: {Strings.Warning}: {Strings.DestructiveOperationWarning}" }, UserQueue.Shown);
		Assert.Single(doc.Views.GetPageViews());

		// Every step is switched off except the CO prefix.
		Host.EnqueueInput("LayerPrefix", "CO", "FlattenLayers=No", "UpperCaseLayers=No", "ExplodeBlocks=No", "Purge=No", "ObjectsByLayer=No",
			"DeleteLayouts=No", "WYSIWYG=No", "DeleteDuplicates=No", "OverridePrintColour=No", "OverridePrintWidth=No", "");
		// One Yes answer, for the destructive-operation warning.
		UserQueue.Enqueue(DialogResult.Yes);
		Logic("DLPKPrepareXREF", doc, out var result);

		Assert.Equal(Result.Success, result);
		Assert.Equal(UnitSystem.Inches, doc.ModelUnitSystem);
		// With the steps off, layers keep their case, their nesting and the hidden and empty ones,
		// and only gain the prefix.
		Assert.Equal(new[] { "CO_Default", "CO_Walls", "CO_Walls::Inner", "CO_doors", "CO_Notes", "CO_Hidden", "CO_Empty" },
			doc.Layers.Where(l => !l.IsDeleted).Select(l => l.FullPath));
		// The block is kept and only renamed with the prefix.
		Assert.Equal("CO_Door", doc.InstanceDefinitions.GetList(true).Single().Name);
		Assert.Single(doc.Views.GetPageViews());
		// Nothing is scaled or de-duplicated, so the lengths stay 1, 1 and 2 inches.
		Assert.Equal(new[] { 1.0, 1.0, 2.0 }, doc.Objects.Where(o => !o.IsDeleted).Select(o => o.Geometry).OfType<Curve>().Select(c => c.GetLength()));
		Assert.All(doc.Layers, l => Assert.Equal(0, l.PlotWeight));
	}
}
