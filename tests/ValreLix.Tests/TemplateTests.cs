/*
 * Drives template handling end to end: the load, detach and asset-import command logic, and saving
 * and reopening documents that carry settings and template data. It also covers the options page,
 * the document-properties page, and the main panel's template link and file watch. Templates are
 * copies of the metric default, changed by a callback and written into one temporary folder that
 * the whole class shares. Marked adds a linetype named after the file, so a test can tell which
 * template ended up cached. Dialog answers are queued on UserQueue before the action that shows
 * the dialog, in the order the dialogs appear. Shown searches the texts recorded as displayed.
 */
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Hosting;
using Rhino.UI;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using Xunit;
using S = TELSAZO.Pack.Language.Strings;

namespace ValreLix.Tests;

/// <summary>Templates: attach, detach, import assets, document data, the options and document-properties pages,
/// the panel's template actions and its template watch.</summary>
public class TemplateTests
{
	/// <summary>
	/// One folder serves the whole class, so writing a template under a name already used replaces
	/// that file.
	/// </summary>
	static readonly string dir = Directory.CreateTempSubdirectory("valrelix-templates-").FullName;
	static TELSAZO.Pack.ValreLixPlugIn P => TestHost.PlugIn;

	/// <summary>A copy of the metric default template, changed, written to a file of its own.</summary>
	static string Template(string name, Action<File3dm> change = null)
	{
		// Reading P loads the plug-in first, which points its folders at the test run before the
		// default templates are made.
		_ = P;
		TELSAZO.Pack.Utilities.TemplateManagementHelpers.EnsureDefaultTemplatesExist();
		var file = File3dm.Read(SettingDefaults.METRIC_TEMPLATE_FILE_PATH);
		change?.Invoke(file);
		var path = Path.Combine(dir, name + ".3dm");
		// The second argument is the 3dm file version. The test fails if the write fails.
		Assert.True(file.Write(path, 8));
		return path;
	}

	/// <summary>
	/// Queues a handler for the next template dialog. The handler clicks the button whose caption
	/// matches.
	/// </summary>
	static void ClickInDialog(string button) =>
		UserQueue.Enqueue((EtoProjectTemplateDialog d) => d.Children.OfType<Button>().First(b => b.Text == button).PerformClick());

	/// <summary>
	/// A substring match over every text recorded since the last UserQueue.Clear.
	/// </summary>
	static bool Shown(string text) => UserQueue.Shown.Any(s => s.Contains(text));

	[Fact]
	public void LoadTemplate_attaches_the_imperial_default_to_an_inch_document_and_queues_the_pack_update()
	{
		var doc = TestHost.NewDocument(UnitSystem.Inches);
		var queued = P.QueueLength;

		Assert.Equal(Result.Success, TestHost.RunLogic("DLPKLoadTemplate", doc));

		// Both default template files exist after the first load.
		Assert.True(File.Exists(SettingDefaults.METRIC_TEMPLATE_FILE_PATH) && File.Exists(SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH));
		Assert.True(P.TemplateIsAttached);
		Assert.Equal(UnitSystem.Inches, P.TemplateFileCache.Settings.PageUnitSystem);
		Assert.Equal(TELSAZO.Pack.UnitScheme.Imperial, P.DocumentSettings.GetUnitScheme());
		Assert.NotNull(P.TemplateFileCache.AllInstanceDefinitions.FindId(P.DocumentSettings.GetDefaultTitleBlockInstanceDefinitionId()));
		// The load adds exactly one entry to the plug-in's update queue.
		Assert.Equal(queued + 1, P.QueueLength);
		// With a default that matches the units, no message or dialog appears.
		Assert.Empty(UserQueue.Shown);
	}

	[Fact]
	public void LoadTemplate_refuses_a_missing_file_a_foreign_file_and_a_declined_page_unit_switch()
	{
		var foreign = Path.Combine(dir, "foreign.3dm");
		// An empty 3dm file that can be read but is not a valid template.
		new File3dm().Write(foreign, 8);
		var centimetres = Template("centimetres", f => f.Settings.PageUnitSystem = UnitSystem.Centimeters);
		// Each case pairs a path with the message it must show: a missing file, the foreign file,
		// and the centimetre template. No answer is queued, so its page-unit question counts as
		// declined.
		foreach (var (path, message) in new[] { (Path.Combine(dir, "missing.3dm"), S.TemplateFileNotFoundWarning), (foreign, S.InvalidTemplate), (centimetres, S.TemplateImportAborted) })
		{
			var doc = TestHost.NewDocument();
			P.DocumentSettings.SetTemplateFilePath(path);
			Assert.Equal(Result.Failure, TestHost.RunLogic("DLPKLoadTemplate", doc));
			Assert.False(P.TemplateIsAttached);
			Assert.True(Shown(message), message);
			// Every refusal leaves the document's millimetre page units unchanged.
			Assert.Equal(UnitSystem.Millimeters, doc.PageUnitSystem);
		}

		// the same page-unit question answered Yes switches the document's page units
		var switched = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(centimetres);
		UserQueue.Enqueue(DialogResult.Yes);
		Assert.Equal(Result.Success, TestHost.RunLogic("DLPKLoadTemplate", switched));
		Assert.Equal(UnitSystem.Centimeters, switched.PageUnitSystem);
		Assert.True(P.TemplateIsAttached);
	}

	[Fact]
	public void DetachTemplate_detaches_and_forgets_the_path_and_says_when_nothing_was_attached()
	{
		var doc = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(Template("detach"));
		// The result is ignored, because the load only needs to attach something for the detach to
		// act on.
		TestHost.RunLogic("DLPKLoadTemplate", doc);

		// The first detach prints the deactivated text and forgets the path. The second finds
		// nothing attached and prints the other text.
		Assert.Contains(S.TemplateDeactivated, TestHost.Output(() => TestHost.RunLogic("DLPKDetachTemplate", doc)));
		Assert.False(P.TemplateIsAttached);
		Assert.Null(P.DocumentSettings.GetTemplateFilePath());
		Assert.Contains(S.TemplateNotDeactivated, TestHost.Output(() => TestHost.RunLogic("DLPKDetachTemplate", doc)));
	}

	/// <summary>
	/// Adds a linetype, a hatch pattern and a material to the default content, so a layers-only
	/// import can be told apart from a full one.
	/// </summary>
	static string AssetTemplate() => Template("assets", f =>
	{
		f.AllLinetypes.Add(new Linetype { Name = "Fine Dash" });
		f.AllHatchPatterns.Add(new HatchPattern { Name = "Grid Hatch" });
		f.AllMaterials.Add(new Material { Name = "Concrete" });
	});

	[Fact]
	public void ImportTemplateAssets_takes_the_scripted_mode_and_filter_then_everything_interactively()
	{
		var doc = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(AssetTemplate());

		// The scripted run sets the mode to Layers, then filters with "Key Plan*". Only the
		// matching layers follow Default, and no linetype comes across.
		Host.EnqueueInput("ImportMode=Layers", "FilterExpression", "Key Plan*", "Enter");
		Assert.Equal(Result.Success, TestHost.RunLogic("DLPKImportTemplateAssets", doc, RunMode.Scripted));
		Assert.Equal(new[] { "Default", "Key Plan Outline", "Key Plan Match Line", "Key Plan Label" }, doc.Layers.Select(l => l.FullPath));
		Assert.Null(doc.Linetypes.FindName("Fine Dash"));

		// An interactive run with no queued input imports everything: nine layers, the extra
		// linetype, hatch and material, and the template's text dimension style.
		Assert.Equal(Result.Success, TestHost.RunLogic("DLPKImportTemplateAssets", doc));
		Assert.Equal(9, doc.Layers.Count(l => !l.IsDeleted));
		Assert.NotNull(doc.Linetypes.FindName("Fine Dash"));
		Assert.NotNull(doc.HatchPatterns.FindName("Grid Hatch"));
		Assert.Contains(doc.Materials, m => m.Name == "Concrete");
		Assert.NotNull(doc.DimStyles.FindName("ValreLix Text"));
	}

	[Fact]
	public void ImportTemplateAssets_uses_the_attached_template_and_fails_on_a_missing_file()
	{
		var doc = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(AssetTemplate());
		TestHost.RunLogic("DLPKLoadTemplate", doc);
		// The file is deleted after loading, so this import must read from the attached template
		// rather than from disk.
		File.Delete(P.DocumentSettings.GetTemplateFilePath());
		// Materials mode brings the material but not the linetype.
		Host.EnqueueInput("ImportMode=Materials");
		Assert.Equal(Result.Success, TestHost.RunLogic("DLPKImportTemplateAssets", doc, RunMode.Scripted));
		Assert.Contains(doc.Materials, m => m.Name == "Concrete");
		Assert.Null(doc.Linetypes.FindName("Fine Dash"));

		var unattached = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(Path.Combine(dir, "missing.3dm"));
		// A document with nothing attached and a missing path fails and prints the loading error.
		Assert.Contains(S.ErrorLoadingTemplate, TestHost.Output(() => Assert.Equal(Result.Failure, TestHost.RunLogic("DLPKImportTemplateAssets", unattached))));
	}

	[Fact]
	public void Saved_document_carries_its_settings_and_template_bytes_through_open_and_new_from_it()
	{
		var doc = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(AssetTemplate());
		TestHost.RunLogic("DLPKLoadTemplate", doc);
		// Set after loading, so the saved document carries a prefix that is not the default.
		P.DocumentSettings.SetInstanceDefinitionNamePrefix("PX");
		var path = Path.Combine(dir, "project.3dm");
		Assert.True(doc.Save(path));
		// With the template file gone, the reopened document's cache can only come from the data
		// saved inside it.
		File.Delete(P.DocumentSettings.GetTemplateFilePath());
		var plain = TestHost.NewDocument();
		// A second saved document without a template, used to check that the per-document state
		// switches.
		Assert.True(plain.Save(Path.Combine(dir, "plain.3dm")));
		doc.Close();
		plain.Close();

		var opened = RhinoDoc.Open(path);
		Assert.Equal("PX", P.DocumentSettings.GetInstanceDefinitionNamePrefix());
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("Fine Dash"));
		RhinoDoc.Open(Path.Combine(dir, "plain.3dm"));
		Assert.False(P.TemplateIsAttached);
		Assert.NotEqual("PX", P.DocumentSettings.GetInstanceDefinitionNamePrefix());
		// Making the first document active again brings back its attached template and settings.
		RhinoDoc.ActiveDoc = opened;
		Assert.True(P.TemplateIsAttached);

		// A new document made from the saved file as its template inherits the prefix and the
		// embedded template as well.
		RhinoDoc.Create(path);
		Assert.Equal("PX", P.DocumentSettings.GetInstanceDefinitionNamePrefix());
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("Fine Dash"));
	}

	static (OptionsDialogPage page, List<FilePicker> pickers) OptionsPage()
	{
		// The file pickers are taken in layout order: index 0 is metric and index 1 is imperial.
		// The page is then activated as on display.
		var page = Host.OptionsPages().OfType<EtoPlugInOptions>().Single();
		var pickers = ((Container)page.PageControl).Children.OfType<FilePicker>().ToList();
		page.OnActivate(true);
		return (page, pickers);
	}

	[Fact]
	public void Options_page_stores_the_default_templates_and_language_the_loader_then_uses_and_resets_them()
	{
		var metric = Template("options-metric", f => f.AllLinetypes.Add(new Linetype { Name = "Options Metric" }));
		var imperial = Template("options-imperial", f => f.Settings.PageUnitSystem = UnitSystem.Inches);
		TestHost.NewDocument();
		var (page, pickers) = OptionsPage();
		pickers[0].FilePath = metric;
		pickers[1].FilePath = imperial;
		var language = ((Container)page.PageControl).Children.OfType<DropDown>().Single();
		// Selects the English entry by its key.
		language.SelectedIndex = language.Items.IndexOf(language.Items.First(i => i.Key == "en"));
		page.OnActivate(false); // the user switches to another page, then confirms
		Assert.True(page.OnApply());
		Assert.Equal((metric, imperial, "en"), (P.Settings.GetMetricTemplateFilePath(), P.Settings.GetImperialTemplateFilePath(), P.Settings.GetLanguageOverride()));

		var doc = TestHost.NewDocument();
		// The loader now picks the chosen metric file, which its marker linetype shows.
		TestHost.RunLogic("DLPKLoadTemplate", doc);
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("Options Metric"));

		(page, pickers) = OptionsPage();
		// Each reset button asks for confirmation, so a Yes is queued before each click.
		foreach (var reset in ((Container)page.PageControl).Children.OfType<Button>().Where(b => b.Text == S.Reset))
		{
			UserQueue.Enqueue(DialogResult.Yes);
			reset.PerformClick();
		}
		page.OnApply();
		Assert.Equal(SettingDefaults.METRIC_TEMPLATE_FILE_PATH, P.Settings.GetMetricTemplateFilePath());
		Assert.Equal(SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH, P.Settings.GetImperialTemplateFilePath());
	}

	[Fact]
	public void Options_pickers_refuse_foreign_and_wrong_unit_templates_and_ask_before_switching_page_units()
	{
		var foreign = Path.Combine(dir, "foreign-options.3dm");
		new File3dm().Write(foreign, 8);
		var inches = Template("options-inches", f => f.Settings.PageUnitSystem = UnitSystem.Inches);
		var metric = Template("options-mm");
		var centimetres = Template("options-cm", f => f.Settings.PageUnitSystem = UnitSystem.Centimeters);
		var doc = TestHost.NewDocument();
		var (_, pickers) = OptionsPage();
		var before = pickers[0].FilePath;

		// The foreign file, an inch template on the metric picker, and a centimetre template with
		// its unit question unanswered are each refused, and the picker goes back to its earlier
		// path.
		foreach (var path in new[] { foreign, inches, centimetres })
		{
			pickers[0].FilePath = path;
			Assert.Equal(before, pickers[0].FilePath);
		}
		Assert.True(Shown(S.InvalidTemplate) && Shown(S.InvalidTemplateFileSelected) && Shown(S.TemplateImportAborted));
		// The imperial picker refuses a millimetre template.
		pickers[1].FilePath = metric;
		Assert.NotEqual(metric, pickers[1].FilePath);
		Assert.Equal(UnitSystem.Millimeters, doc.PageUnitSystem);

		// With Yes queued, the centimetre template is accepted and the document's page units
		// switch with it.
		UserQueue.Enqueue(DialogResult.Yes);
		pickers[0].FilePath = centimetres;
		Assert.Equal(centimetres, pickers[0].FilePath);
		Assert.Equal(UnitSystem.Centimeters, doc.PageUnitSystem);
	}

	/// <summary>A document with the template at <paramref name="path"/> attached, and its Document Properties page.</summary>
	static (RhinoDoc doc, OptionsDialogPage page, Container control) DocumentPage(string path)
	{
		var doc = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(path);
		TestHost.RunLogic("DLPKLoadTemplate", doc);
		var page = Host.DocumentPropertiesPages(doc).OfType<EtoDocumentProperties>().Single();
		page.OnActivate(true);
		return (doc, page, (Container)page.PageControl);
	}

	static string Marked(string name) => Template(name, f => f.AllLinetypes.Add(new Linetype { Name = name }));

	[Fact]
	public void Document_page_chooses_another_template_and_stores_identification_mode_and_block_prefix()
	{
		var (_, page, control) = DocumentPage(Marked("doc-first"));
		var second = Marked("doc-second");
		// The dialog handler is queued first and picks Switch. The queued path then answers the
		// file prompt that follows.
		ClickInDialog(S.Switch);
		UserQueue.Enqueue(second);
		// The page has one button, which opens the template dialog.
		control.Children.OfType<Button>().Single().PerformClick();
		Assert.Contains(control.Children.OfType<Label>(), l => l.Text == second);
		control.Children.OfType<TextBox>().Single().Text = "PRJ";
		control.Children.OfType<EnumDropDown<TELSAZO.Pack.DrawingIdentificationMode>>().Single().SelectedValue = TELSAZO.Pack.DrawingIdentificationMode.AECStandard;
		page.OnActivate(false); // the user switches to another page, then confirms
		Assert.True(page.OnApply());

		// After Apply, the new path is stored and its template is cached.
		Assert.Equal(second, P.DocumentSettings.GetTemplateFilePath());
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("doc-second"));
		Assert.Equal("PRJ", P.DocumentSettings.GetInstanceDefinitionNamePrefix());
		Assert.Equal(TELSAZO.Pack.DrawingIdentificationMode.AECStandard, P.DocumentSettings.GetDrawingIdentificationMode());
	}

	[Fact]
	public void Document_page_reloads_at_once_clears_on_apply_and_refuses_to_edit_the_default_in_place()
	{
		var path = Marked("doc-reload");
		var (doc, page, control) = DocumentPage(path);
		var button = control.Children.OfType<Button>().Single();
		// Rewrites the attached file with an extra linetype. Reload picks it up at once, without
		// Apply.
		Template("doc-reload", f => f.AllLinetypes.Add(new Linetype { Name = "Edited" }));
		ClickInDialog(S.Reload);
		button.PerformClick();
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("Edited"));

		File.Delete(path); // Edit addresses the document's own template: its missing file is written again from the attached one
		ClickInDialog(S.LinkEdit);
		button.PerformClick();
		Assert.NotNull(File3dm.Read(path)?.AllLinetypes.FindName("Edited"));

		// Clear only changes the label. The stored path stays until Apply.
		ClickInDialog(S.Clear);
		button.PerformClick();
		Assert.Contains(control.Children.OfType<Label>(), l => l.Text == S.ProjectTemplateNotSet);
		Assert.Equal(path, P.DocumentSettings.GetTemplateFilePath());
		page.OnApply();
		Assert.Null(P.DocumentSettings.GetTemplateFilePath());
		Assert.False(P.TemplateIsAttached);
		var saved = Path.Combine(dir, "doc-cleared.3dm");
		// Saving and reopening after Apply keeps the document without a template.
		Assert.True(doc.Save(saved));
		doc.Close();
		RhinoDoc.Open(saved);
		Assert.False(P.TemplateIsAttached);

		P.Settings.ApplyDefaultSettings(TELSAZO.Pack.MeasurementSystem.Metric, false); // as at start-up with a metric document
		(_, page, control) = DocumentPage(P.Settings.GetTemplateFilePath());
		ClickInDialog(S.LinkEdit);
		// Ok dismisses the warning about editing the default. The save prompt then gets the
		// default path again, which is also refused.
		UserQueue.Enqueue(DialogResult.Ok);
		UserQueue.Enqueue(P.Settings.GetTemplateFilePath());
		control.Children.OfType<Button>().Single().PerformClick();
		Assert.True(Shown(S.DefaultTemplateCannotBeEdited) && Shown(S.CannotSaveTemplateToDefaultPath));
		page.OnApply();
		// Neither refusal changed the default path.
		Assert.Equal(SettingDefaults.METRIC_TEMPLATE_FILE_PATH, P.Settings.GetTemplateFilePath());

		var existing = Marked("doc-overwritten"); // an existing file, its overwrite confirmed in the save dialog
		ClickInDialog(S.LinkEdit);
		UserQueue.Enqueue(DialogResult.Ok);
		UserQueue.Enqueue(existing);
		control.Children.OfType<Button>().Single().PerformClick();
		// The save replaced the existing file with the default content, so its marker linetype is
		// gone.
		Assert.Null(File3dm.Read(existing).AllLinetypes.FindName("doc-overwritten"));
	}

	/// <summary>A document with the template at <paramref name="path"/> attached, and the panel's template link.</summary>
	static (RhinoDoc doc, EtoMainPanel panel, LinkButton link) PanelLink(string path)
	{
		var doc = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(path);
		TestHost.RunLogic("DLPKLoadTemplate", doc);
		Host.RaiseIdle();
		var panel = Panels.GetPanel<EtoMainPanel>(doc);
		// The template link is the LinkButton whose text starts with the localized Template label
		// and a colon.
		return (doc, panel, panel.Children.OfType<LinkButton>().Single(l => l.Text.StartsWith(S.Template + ":")));
	}

	[Fact]
	public void Panel_template_link_attaches_another_chosen_template()
	{
		var (_, _, link) = PanelLink(Marked("panel-first"));
		var second = Marked("panel-second");
		ClickInDialog(S.Switch);
		UserQueue.Enqueue(second);
		link.PerformClick();

		Assert.Equal(second, P.DocumentSettings.GetTemplateFilePath());
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("panel-second"));
		// Attaching also records the file's current write time as the watch baseline.
		Assert.Equal(File.GetLastWriteTimeUtc(second), P.DocumentSettings.GetTemplateLastSeenWriteTimeUtc());
		// The link text shows the newly attached file.
		Assert.EndsWith("panel-second.3dm", link.Text);
	}

	[Fact]
	public void Panel_template_link_clears_with_or_without_a_saved_copy_reloads_and_is_blocked_in_a_template_document()
	{
		var path = Marked("panel-clear");
		var (_, _, link) = PanelLink(path);
		var copy = Path.Combine(dir, "panel-copy.3dm");
		ClickInDialog(S.Clear);
		// Yes to saving a copy, then the copy's path for the save prompt.
		UserQueue.Enqueue(DialogResult.Yes);
		UserQueue.Enqueue(copy);
		link.PerformClick();
		Assert.False(P.TemplateIsAttached);
		Assert.Null(P.DocumentSettings.GetTemplateFilePath());
		// The copy is a valid template with the detached template's content.
		Assert.True(File3dm.Read(copy).GetIsValidValreLixTemplate(out _));
		Assert.NotNull(File3dm.Read(copy).AllLinetypes.FindName("panel-clear"));

		(_, _, link) = PanelLink(path);
		ClickInDialog(S.Clear);
		// No skips the copy, and the template is still detached.
		UserQueue.Enqueue(DialogResult.No);
		link.PerformClick();
		Assert.False(P.TemplateIsAttached);

		// The path is set directly so that Reload has a file to read.
		P.DocumentSettings.SetTemplateFilePath(path);
		ClickInDialog(S.Reload);
		link.PerformClick();
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("panel-clear"));

		// Once the document is marked as a template itself, the link only shows a message box.
		P.DocumentSettings.SetIsTELSAZOTemplate(true);
		// Clearing first leaves Shown holding only what this click displays.
		UserQueue.Clear();
		link.PerformClick();
		Assert.Equal(new[] { $"MessageBox: {S.CannotAttachTemplateToTemplateDocument}" }, UserQueue.Shown);
	}

	[Fact]
	public void Template_watch_stops_at_the_licence_and_behind_it_a_changed_file_prompts_a_reload()
	{
		var path = Marked("watched");
		var (_, panel, _) = PanelLink(path);
		var settings = P.DocumentSettings;
		// The tick gets a null argument and stops at the licence check, so it records no baseline
		// and shows nothing.
		TestHost.Call(panel, "TemplateWatchTick", new object[] { null });
		Assert.Null(settings.GetTemplateLastSeenWriteTimeUtc());
		Assert.Empty(UserQueue.Shown);

		// The private static method is called through reflection to record the baseline that the
		// tick does not reach.
		typeof(EtoMainPanel).GetMethod("StampTemplateWatchBaseline", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, [settings]);
		Template("watched", f => f.AllLinetypes.Add(new Linetype { Name = "Changed" }));
		// Moving the write time a minute ahead makes it later than the stamped baseline, even if
		// both land in the same clock tick.
		File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
		Assert.True(File.GetLastWriteTimeUtc(path) > settings.GetTemplateLastSeenWriteTimeUtc());
		UserQueue.Enqueue(DialogResult.Yes);
		// The prompt is called directly with Yes queued. It reloads the template and moves the
		// baseline to the new write time.
		TestHost.Call(panel, "ShowTemplateEditedPrompt", settings, path);
		Assert.True(Shown(S.TemplateEditedReloadPrompt));
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("Changed"));
		Assert.Equal(File.GetLastWriteTimeUtc(path), settings.GetTemplateLastSeenWriteTimeUtc());
	}
}
