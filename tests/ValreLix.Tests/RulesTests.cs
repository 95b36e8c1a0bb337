/*
 * Checks the plug-in's helper rules through the calls its jobs make: identifier counting, safe
 * file names, wildcard-filtered layer import, merging revision registers across layouts, the
 * update queue that drops duplicates, the metric default template with the string table, and the
 * title-block scale bar labels. Most tests begin with TestHost.NewDocument, which clears queued
 * user answers and command input before it creates a document. Each Fact therefore builds its own
 * document and scripted input. The update-queue test reads a private field through reflection,
 * empties it before use, and leaves it empty afterwards.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Hosting;
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using Xunit;
using static TELSAZO.Pack.Data.ObjectQueueAction;

namespace ValreLix.Tests;

/// <summary>The rules of the plug-in's own helpers that the jobs rest on, checked the way their callers use them.</summary>
public class RulesTests
{
	[Fact]
	public void Next_identifier_counts_up_the_trailing_number_or_letters_with_carry_and_padding()
	{
		// page names (panel, layout duplication), detail labels (idle pass) and revision codes (layout edit)
		var cases = new Dictionary<string, string> { [""] = "1", ["1"] = "2", ["A-099"] = "A-100", ["P9"] = "P10", ["C"] = "D", ["AZ"] = "BA", ["z"] = "aa" };
		// Each key maps to its expected successor. A digit carry keeps the width ("A-099" to
		// "A-100"). A digit run can grow ("P9" to "P10"). Letters carry and keep their case ("AZ"
		// to "BA", "z" to "aa"). An empty string starts at "1".
		Assert.All(cases, c => Assert.Equal(c.Value, c.Key.IncrementAlphaNumeric()));
		// A null string acts like an empty one and also yields "1", so callers need no null check.
		Assert.Equal("1", ((string)null).IncrementAlphaNumeric());
	}

	[Fact]
	public void Safe_file_name_drops_unsafe_characters_and_joins_words_with_hyphens()
	{
		// Colons, slashes and question marks are removed and the ends are trimmed. Each remaining
		// run of spaces becomes one hyphen, so "(North) / &" turns into "(North)-&". Underscores,
		// parentheses and ampersands stay.
		Assert.Equal("A-101_Plan-(North)-&-Roof", " A-101_Plan: (North) / & Roof? ".ToSafeFileName());
		Assert.Equal(string.Empty, ((string)null).ToSafeFileName()); // no phase code / pack type set
	}

	[Fact]
	public void Template_assets_import_takes_the_layers_whose_path_matches_the_wildcard_filter()
	{
		// Runs the import scripted on a fresh document and returns only the layer paths it added,
		// sorted. It finds them by removing the paths that existed before.
		string[] Import(string filter)
		{
			var doc = TestHost.NewDocument();
			// Checked before the import, so a document with no cached template fails here rather
			// than showing up as an empty import.
			Assert.NotNull(TestHost.PlugIn.TemplateFileCache);
			var before = doc.Layers.Select(l => l.FullPath).ToList();
			// The input is read in order: the mode option set to Layers, the filter option, the
			// pattern, and an empty entry that ends the prompt.
			Host.EnqueueInput($"{Strings.ImportTemplateMode}=Layers", Strings.FilterExpression, filter, "");
			Assert.Equal(Result.Success, TestHost.RunLogic("DLPKImportTemplateAssets", doc, RunMode.Scripted));
			return doc.Layers.Select(l => l.FullPath).Except(before).Order().ToArray();
		}

		Assert.Equal(new[] { "Table Underline" }, Import("t*E")); // '*', any case, the whole name (not "Title Block")
		Assert.Equal(new[] { "Table Border" }, Import("tabl? b")); // no '*': found anywhere in the name; '?' one character
	}

	[Fact]
	public void Revision_registers_of_several_layouts_merge_row_by_row_with_varying_fields_flagged()
	{
		var date = new DateTime(2024, 5, 1);
		DrawingRevisionRow Row(string rev, string drawn) => new() { Revision = rev, Date = date, Drawn = drawn, Checked = "CK", Approved = "AP", Comment = "Issue" };
		// Each inner array is one layout's register, and rows pair up by position. Row 0 compares
		// B/JS with B/MK. Row 1 compares A with nothing from the second layout.
		var merged = DrawingRevisionRow.CalculateEqualitySet(new[] { new[] { Row("B", "JS"), Row("A", "JS") }, new[] { Row("B", "MK") } }).ToList();

		Assert.Equal(2, merged.Count);
		// Fields that match pass through (revision B and the shared date). The differing Drawn
		// becomes the VARIES marker, so the row is not flagged equal.
		Assert.Equal(("B", SettingDefaults.VARIES, (DateTime?)date, false), (merged[0].InferredRevision, merged[0].InferredDrawn, merged[0].InferredDate, merged[0].RowsAreEqual));
		Assert.Equal((SettingDefaults.VARIES, (DateTime?)null, false), (merged[1].InferredRevision, merged[1].InferredDate, merged[1].RowsAreEqual)); // missing on one layout
		merged[0].InferredDrawn = "AB"; // an edit in the grid applies to every layout
		// The grid edit sets Drawn on every underlying row, so the per-field flag turns true.
		Assert.True(merged[0].DrawnAreEqual);

		// a row all layouts share is deleted from each layout's list by value
		var shared = DrawingRevisionRow.CalculateEqualitySet(new[] { new[] { Row("C", "JS") }, new[] { Row("C", "JS") } }).Single();
		// Two layouts with identical single rows merge into one row that is equal in every field.
		Assert.True(shared.RowsAreEqual);
		var list = new List<DrawingRevisionRow> { Row("C", "JS") };
		// shared is a different instance from the list's row, so Remove can only succeed if the
		// row type compares field values.
		Assert.True(list.Remove(shared));
	}

	[Fact]
	public void Update_queue_holds_each_object_and_action_once()
	{
		var plugIn = TestHost.PlugIn;
		var doc = TestHost.NewDocument();
		// The queue is private, so it is read through reflection. It is cleared because the
		// plug-in is shared and earlier work may have left entries.
		var queue = (Queue<ObjectQueueAction>)typeof(ValreLixPlugIn).GetField("sheet_object_update_queue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(plugIn);
		var page = doc.Views.AddPageView("A-101", 420, 297);
		queue.Clear();
		// The six calls hold two repeats, which are dropped: the second (page, Update) and the
		// second (null, UpdateTOC). (page, UpdatePack) stays, because the same object with another
		// action counts as distinct.
		foreach (var (obj, action) in new (object, QueueAction)[] { (page, QueueAction.Update), (null, QueueAction.UpdateTOC), (page, QueueAction.Update), (doc, QueueAction.UpdatePack), (null, QueueAction.UpdateTOC), (page, QueueAction.UpdatePack) })
			plugIn.EnqueueUnique(obj, action);

		// The entries that remain keep the order they were first added in, and two null objects
		// count as the same entry.
		Assert.Equal(new (object, QueueAction)[] { (page, QueueAction.Update), (null, QueueAction.UpdateTOC), (doc, QueueAction.UpdatePack), (page, QueueAction.UpdatePack) },
			queue.Select(q => (q.Object, q.Action)));
		// Cleared again so that entries pointing at this test's page are not left in the shared
		// plug-in.
		queue.Clear();
	}

	[Fact]
	public void New_metric_document_attaches_the_metric_default_template_and_every_string_resolves()
	{
		var plugIn = TestHost.PlugIn;
		TestHost.NewDocument(UnitSystem.Millimeters);
		var template = plugIn.TemplateFileCache;

		Assert.NotNull(template);
		Assert.Equal(UnitSystem.Millimeters, template.Settings.PageUnitSystem);
		Assert.True(template.GetIsValidValreLixTemplate(out var message), message);
		// The document's default title block id must be one of the title block definitions in the
		// template.
		Assert.Contains(plugIn.DocumentSettings.GetDefaultTitleBlockInstanceDefinitionId(), template.GetTitleblockInstanceDefinitions(false).Select(d => d.Id));

		// every key has text; only the strings the code formats take arguments: the layer count takes one, the other two take two each
		var keys = typeof(Strings).GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(p => p.PropertyType == typeof(string)).ToList();
		// The exact count pins the set of string properties, so adding or removing one means
		// updating this number.
		Assert.Equal(533, keys.Count);
		foreach (var key in keys)
		{
			var text = (string)key.GetValue(null);
			Assert.False(string.IsNullOrWhiteSpace(text), key.Name);
			// The argument count is the highest placeholder index plus one. A text using {0} and
			// {1} gives 2, and with no placeholders DefaultIfEmpty supplies 0.
			int arguments = Regex.Matches(text, @"\{(\d+)").Select(m => int.Parse(m.Groups[1].Value) + 1).DefaultIfEmpty().Max();
			Assert.True(arguments == (key.Name is nameof(Strings.LockedDetailViews) or nameof(Strings.ModelUnitsMismatchMessage) ? 2 : key.Name is nameof(Strings.FixedLayerPlotTransparency) ? 1 : 0), key.Name);
		}
		// Formatting with 3 and 1 confirms that both placeholders sit where the English sentence
		// expects them.
		Assert.Equal("Locked 3 detail views (1 were already locked).", string.Format(Strings.LockedDetailViews, 3, 1));
	}

	[Fact]
	public void Title_block_scale_bar_picks_its_units_by_scale_and_labels_the_true_ratio()
	{
		// Sets the model and page units, adds an A3-sized layout with one top detail at the given
		// scale, and regenerates the title block. It then joins the text of the only scale-bar
		// block with " | ".
		string ScaleBar(UnitSystem model, UnitSystem page, double scale)
		{
			var doc = TestHost.NewDocument(model);
			doc.PageUnitSystem = page;
			Assert.NotNull(TestHost.PlugIn.TemplateFileCache);
			var layout = doc.Views.AddPageView("A-101", 420, 297);
			var detail = layout.AddDetailView("Plan", new Point2d(10, 10), new Point2d(200, 200), DefinedViewportProjection.Top);
			// Scale is not ignored, so the title block reads the scale set next.
			detail.SetIgnoreScale(false);
			detail.SetDetailScale(scale);
			layout.UpdateTitleBlockInstanceDefinition();
			var bar = doc.InstanceDefinitions.FindTemplateObjectCategory(TemplateObjectCategory.Scalebar).Single();
			return string.Join(" | ", bar.GetObjects().Select(o => o.Geometry).OfType<TextEntity>().Select(t => t.PlainText));
		}

		// stops halve from the best fit; only the last carries the unit; labels move up to m / km, or to ft and inch fractions
		Assert.Equal("1:100 @ A3 | 0 | 1.3 | 2.5 | 5 | 10 m", ScaleBar(UnitSystem.Meters, UnitSystem.Millimeters, 100));
		// At 1:20000 with a millimetre model, the stops fall in kilometres: 2, 1, 0.5 and 0.25 km.
		Assert.Equal("1:20000 @ A3 | 0 | 0.25 | 0.5 | 1 | 2 km", ScaleBar(UnitSystem.Millimeters, UnitSystem.Millimeters, 20000));
		// For a feet model on inch paper, 100 page inches is 8'-4". The stops 35, 17.5 and 8.75 ft
		// halve to 4.375, which prints as 4.38.
		Assert.Equal("1\" = 8'-4\" | 0 | 4.38 | 8.75 | 17.5 | 35 ft", ScaleBar(UnitSystem.Feet, UnitSystem.Inches, 100));
		// At 1:5 in inches, the halving stop 2.5 in prints as the fraction 2 1/2.
		Assert.Equal("1\" = 5\" | 0 | 2 1/2 | 5 | 10 | 20 in", ScaleBar(UnitSystem.Inches, UnitSystem.Inches, 5));
	}
}
