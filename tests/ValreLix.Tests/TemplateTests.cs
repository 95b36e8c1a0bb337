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
	static readonly string dir = Directory.CreateTempSubdirectory("valrelix-templates-").FullName;
	static TELSAZO.Pack.ValreLixPlugIn P => TestHost.PlugIn;

	/// <summary>A copy of the metric default template, changed, written to a file of its own.</summary>
	static string Template(string name, Action<File3dm> change = null)
	{
		_ = P;
		TELSAZO.Pack.Utilities.TemplateManagementHelpers.EnsureDefaultTemplatesExist();
		var file = File3dm.Read(SettingDefaults.METRIC_TEMPLATE_FILE_PATH);
		change?.Invoke(file);
		var path = Path.Combine(dir, name + ".3dm");
		Assert.True(file.Write(path, 8));
		return path;
	}

	static string Output(Action run)
	{
		var previous = Console.Out;
		var writer = new StringWriter();
		Console.SetOut(writer);
		try { run(); }
		finally { Console.SetOut(previous); }
		return writer.ToString();
	}

	static void ClickInDialog(string button) =>
		UserQueue.Enqueue((EtoProjectTemplateDialog d) => d.Children.OfType<Button>().First(b => b.Text == button).PerformClick());

	static bool Shown(string text) => UserQueue.Shown.Any(s => s.Contains(text));

	[Fact]
	public void LoadTemplate_attaches_the_imperial_default_to_an_inch_document_and_queues_the_pack_update()
	{
		var doc = TestHost.NewDocument(UnitSystem.Inches);
		var queued = P.QueueLength;

		Assert.Equal(Result.Success, TestHost.RunLogic("DLPKLoadTemplate", doc));

		Assert.True(File.Exists(SettingDefaults.METRIC_TEMPLATE_FILE_PATH) && File.Exists(SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH));
		Assert.True(P.TemplateIsAttached);
		Assert.Equal(UnitSystem.Inches, P.TemplateFileCache.Settings.PageUnitSystem);
		Assert.Equal(TELSAZO.Pack.UnitScheme.Imperial, P.DocumentSettings.GetUnitScheme());
		Assert.NotNull(P.TemplateFileCache.AllInstanceDefinitions.FindId(P.DocumentSettings.GetDefaultTitleBlockInstanceDefinitionId()));
		Assert.Equal(queued + 1, P.QueueLength);
		Assert.Empty(UserQueue.Shown);
	}

	[Fact]
	public void LoadTemplate_refuses_a_missing_file_a_foreign_file_and_a_declined_page_unit_switch()
	{
		var foreign = Path.Combine(dir, "foreign.3dm");
		new File3dm().Write(foreign, 8);
		var centimetres = Template("centimetres", f => f.Settings.PageUnitSystem = UnitSystem.Centimeters);
		foreach (var (path, message) in new[] { (Path.Combine(dir, "missing.3dm"), S.TemplateFileNotFoundWarning), (foreign, S.InvalidTemplate), (centimetres, S.TemplateImportAborted) })
		{
			var doc = TestHost.NewDocument();
			P.DocumentSettings.SetTemplateFilePath(path);
			Assert.Equal(Result.Failure, TestHost.RunLogic("DLPKLoadTemplate", doc));
			Assert.False(P.TemplateIsAttached);
			Assert.True(Shown(message), message);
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
		TestHost.RunLogic("DLPKLoadTemplate", doc);

		Assert.Contains(S.TemplateDeactivated, Output(() => TestHost.RunLogic("DLPKDetachTemplate", doc)));
		Assert.False(P.TemplateIsAttached);
		Assert.Null(P.DocumentSettings.GetTemplateFilePath());
		Assert.Contains(S.TemplateNotDeactivated, Output(() => TestHost.RunLogic("DLPKDetachTemplate", doc)));
	}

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

		Host.EnqueueInput("ImportMode=Layers", "FilterExpression", "Key Plan*", "Enter");
		Assert.Equal(Result.Success, TestHost.RunLogic("DLPKImportTemplateAssets", doc, RunMode.Scripted));
		Assert.Equal(new[] { "Default", "Key Plan Outline", "Key Plan Match Line", "Key Plan Label" }, doc.Layers.Select(l => l.FullPath));
		Assert.Null(doc.Linetypes.FindName("Fine Dash"));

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
		File.Delete(P.DocumentSettings.GetTemplateFilePath());
		Host.EnqueueInput("ImportMode=Materials");
		Assert.Equal(Result.Success, TestHost.RunLogic("DLPKImportTemplateAssets", doc, RunMode.Scripted));
		Assert.Contains(doc.Materials, m => m.Name == "Concrete");
		Assert.Null(doc.Linetypes.FindName("Fine Dash"));

		var unattached = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(Path.Combine(dir, "missing.3dm"));
		Assert.Contains(S.ErrorLoadingTemplate, Output(() => Assert.Equal(Result.Failure, TestHost.RunLogic("DLPKImportTemplateAssets", unattached))));
	}

	[Fact]
	public void Saved_document_carries_its_settings_and_template_bytes_through_open_and_new_from_it()
	{
		var doc = TestHost.NewDocument();
		P.DocumentSettings.SetTemplateFilePath(AssetTemplate());
		TestHost.RunLogic("DLPKLoadTemplate", doc);
		P.DocumentSettings.SetInstanceDefinitionNamePrefix("PX");
		var path = Path.Combine(dir, "project.3dm");
		Assert.True(doc.Save(path));
		File.Delete(P.DocumentSettings.GetTemplateFilePath());
		var plain = TestHost.NewDocument();
		Assert.True(plain.Save(Path.Combine(dir, "plain.3dm")));
		doc.Close();
		plain.Close();

		var opened = RhinoDoc.Open(path);
		Assert.Equal("PX", P.DocumentSettings.GetInstanceDefinitionNamePrefix());
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("Fine Dash"));
		RhinoDoc.Open(Path.Combine(dir, "plain.3dm"));
		Assert.False(P.TemplateIsAttached);
		Assert.NotEqual("PX", P.DocumentSettings.GetInstanceDefinitionNamePrefix());
		RhinoDoc.ActiveDoc = opened;
		Assert.True(P.TemplateIsAttached);

		RhinoDoc.Create(path);
		Assert.Equal("PX", P.DocumentSettings.GetInstanceDefinitionNamePrefix());
		Assert.NotNull(P.TemplateFileCache.AllLinetypes.FindName("Fine Dash"));
	}
}
