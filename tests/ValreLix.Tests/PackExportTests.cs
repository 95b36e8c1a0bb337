/*
 * Tests exporting a document's layouts to PDF files, a combined PDF and a transmittal CSV. Each
 * modal dialog is answered by handlers queued in UserQueue in the order the dialogs appear.
 * NewPack rebuilds the shared static document and layouts at the start of each test, and Export
 * fills the export dialog with a fixed date, so file names end in 20240506. The tests check how
 * file names are built from settings, page data and the text case, and how existing files are
 * replaced, skipped or end the export. Output is checked by reading files back from disk and
 * through PdfSharp.
 */
using System.Text;
using Eto.Forms;
using PdfSharp.Pdf.IO;
using Rhino;
using Rhino.Display;
using Rhino.Hosting;
using Rhino.UI;
using TELSAZO.Licensing;
using TELSAZO.Pack;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using TELSAZO.Pack.ViewModels;
using Xunit;
using S = TELSAZO.Pack.Language.Strings;

namespace ValreLix.Tests;

public class PackExportTests
{
	/// <summary>
	/// Static, and replaced by each test's call to NewPack.
	/// </summary>
	static RhinoDoc doc;
	static RhinoPageView[] layouts;

	/// <summary>A new document with the default template attached and three layouts (A3, A4, A2 landscape).</summary>
	static void NewPack()
	{
		// the dialog starts in the Desktop folder, which .NET gives as "" where there is none
		Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Directory.CreateTempSubdirectory("desktop-").FullName);
		doc = TestHost.NewDocument();
		Assert.NotNull(TestHost.PlugIn.TemplateFileCache);
		// Tuples give name, width, height and title; the comma and quotes in the titles exercise
		// CSV quoting.
		layouts = new[] { ("A-101", 420, 297, "Plan, Level 1"), ("A-102", 297, 210, "Section \"A\""), ("A-103", 594, 420, "Elevation") }
			.Select(l => { var p = doc.Views.AddPageView(l.Item1, l.Item2, l.Item3); SetPageData(p, d => d.SetName(l.Item4)); return p; }).ToArray();
	}

	static void SetPageData(RhinoPageView page, Action<Rhino.Collections.ArchivableDictionary> set)
	{
		// Reads the page dictionary, changes it, and writes it back to the page.
		var data = page.GetPageViewUserData();
		set(data);
		page.SetPageViewUserData(data);
	}

	/// <summary>
	/// Only queues the handler; it runs when the next EtoPackExport dialog opens. The button is
	/// found by its exact text.
	/// </summary>
	static void Export(string folder, string button, PdfIssuePurpose purpose, Action<EtoPackExport> fill = null) =>
		UserQueue.Enqueue((EtoPackExport d) =>
		{
			d.Children.OfType<FilePicker>().Single().FilePath = folder;
			d.Children.OfType<EnumDropDown<PdfIssuePurpose>>().Single().SelectedValue = purpose;
			d.Children.OfType<DateTimePicker>().Single().Value = new DateTime(2024, 5, 6);
			fill?.Invoke(d);
			d.Children.OfType<Button>().Single(b => b.Text == button).PerformClick();
		});

	static (int Pages, double Width, double Height) ReadPdf(string path)
	{
		using var pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);
		// Sizes are rounded to whole points: an A3 landscape page of 420 by 297 mm is 1190.55 by
		// 841.89 pt, read as (1191, 842).
		return (pdf.PageCount, Math.Round(pdf.Pages[0].Width.Point), Math.Round(pdf.Pages[0].Height.Point));
	}

	[Fact]
	public void Export_pack_from_the_panel_writes_pdfs_and_the_transmittal_csv()
	{
		NewPack();
		Host.RaiseIdle();
		TestHost.PlugIn.DocumentSettings.SetProjectTag("NTH");
		// The third layout is not printed, so only two layout PDFs and a two-page combined PDF
		// come out.
		layouts[2].SetPrint(false);
		TestHost.AnswerEula(true);
		EULAManagement.EnsureUserHasAcceptedEULA(TestHost.PlugIn);
		UserQueue.Clear();
		var root = Directory.CreateTempSubdirectory("pack-").FullName;
		var folder = Path.Combine(root, "chosen");
		Directory.CreateDirectory(folder);

		// the typed folder does not exist: the folder prompt asks for one
		Export(Path.Combine(root, "missing"), S.ExportPack, PdfIssuePurpose.Transmit,
			d => d.Children.OfType<EnumDropDown<TextCaseOverride>>().Single().SelectedValue = TextCaseOverride.Upper);
		// The chosen folder is queued as the answer to the folder prompt, after the export
		// dialog's handler.
		UserQueue.Enqueue(folder);
		// Calls the panel's private click handler by name.
		TestHost.Call(Panels.GetPanel<EtoMainPanel>(doc), "BtnExport_Click", null, EventArgs.Empty);

		Assert.Contains("MessageBox: " + S.Information + ": 3 " + S.SuccessfulPdfExport, UserQueue.Shown);
		Assert.Equal(folder, doc.GetPackExportFolder().FullName);
		// With the Upper override, "Plan, Level 1" becomes PLAN-LEVEL-1 and Section "A" becomes
		// SECTION-A.
		Assert.Equal(new[] { "NTH_A-101_PLAN-LEVEL-1_DRAFT_20240506.PDF", "NTH_A-102_SECTION-A_DRAFT_20240506.PDF", "NTH_COMBINED_20240506.PDF", "TRANSMITTAL_20240506.CSV" },
			Directory.GetFiles(folder).Select(Path.GetFileName).Order());
		Assert.Equal((1, 1191, 842), ReadPdf(Path.Combine(folder, "NTH_A-101_PLAN-LEVEL-1_DRAFT_20240506.PDF")));
		Assert.Equal((1, 842, 595), ReadPdf(Path.Combine(folder, "NTH_A-102_SECTION-A_DRAFT_20240506.PDF")));
		Assert.Equal((2, 1191, 842), ReadPdf(Path.Combine(folder, "NTH_COMBINED_20240506.PDF")));

		var csv = File.ReadAllBytes(Path.Combine(folder, "TRANSMITTAL_20240506.CSV"));
		// The transmittal starts with the three-byte UTF-8 preamble.
		Assert.Equal(Encoding.UTF8.Preamble.ToArray(), csv.Take(3));
		var rows = Encoding.UTF8.GetString(csv, 3, csv.Length - 3).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal(3, rows.Length);
		Assert.StartsWith("Document No,Revision,Title,", rows[0]);
		// The title containing a comma is wrapped in quotes.
		Assert.Equal($"A-101,{S.Draft},\"Plan, Level 1\",,,{S.UnknownCategory},,,,NTH_A-101_PLAN-LEVEL-1_DRAFT_20240506.PDF,A3,2024-05-06,,,,", rows[1]);
		// Quotes inside the title are doubled, as CSV requires.
		Assert.Equal($"A-102,{S.Draft},\"Section \"\"A\"\"\",,,{S.UnknownCategory},,,,NTH_A-102_SECTION-A_DRAFT_20240506.PDF,A4,2024-05-06,,,,", rows[2]);
	}
	[Fact]
	public void File_names_follow_the_composition_text_case_and_stay_unique()
	{
		NewPack();
		var settings = TestHost.PlugIn.DocumentSettings;
		// The space in "PRJ 01" becomes a hyphen, and the slash in the tag "n/th" is dropped.
		settings.SetProjectIdentifier("PRJ 01");
		settings.SetProjectPhase(new("S2", "Stage 2"));
		SetPageData(layouts[0], d => d.SetRevisionOverride("C"));
		var date = new DateTime(2024, 5, 6);
		string Name(ExportFileNameComposure c, TextCaseOverride t = TextCaseOverride.NoOverride, DateTime? at = null) =>
			layouts[0].GetFileNameWithoutExtension("n/th", at ?? date, t, c, '_');

		Assert.Equal("PRJ-01_nth_S2_A-101_Plan-Level-1_C_20240506", Name(ExportFileNameComposure.Versioned));
		Assert.Equal("PRJ-01_nth_S2_A-101_Plan-Level-1_20240506", Name(ExportFileNameComposure.NoVersion));
		Assert.Equal("A-101_20240506", Name(ExportFileNameComposure.Simple));
		Assert.Equal("A-101_C_20240506", Name(ExportFileNameComposure.SimpleVersioned));
		Assert.Equal("PRJ-01_NTH_S2_A-101_PLAN-LEVEL-1_C_20240506", Name(ExportFileNameComposure.Versioned, TextCaseOverride.Upper));
		Assert.Equal("a-101_c_20240506", Name(ExportFileNameComposure.SimpleVersioned, TextCaseOverride.Lower));

		// names that come out the same get a numeric suffix; the combined name takes the project, tag and phase
		doc.Views.AddPageView("B 1");
		// "B 1" and "B-1" both give b-1, so the second gets the suffix _(1); with IncludeTimestamp
		// off the date is left out.
		doc.Views.AddPageView("B-1");
		var model = new PackExportViewModel(doc) { IncludeTimestamp = false, Tag = "N", ExportFileNameComposure = ExportFileNameComposure.Simple, TextCaseOverride = TextCaseOverride.Lower };
		Assert.Equal(new[] { "a-101.pdf", "a-102.pdf", "a-103.pdf", "b-1.pdf", "b-1_(1).pdf" }, model.PrintQueueRows.Select(r => r.UniqueFileNameWithExtension));
		Assert.Equal("prj-01_n_s2_combined.pdf", model.GetPdfCombinedFileName());
	}

	/// <summary>
	/// Queues a handler for the next existing-file prompt: it sets "apply to all", then presses the
	/// named button.
	/// </summary>
	static void Answer(string button, bool applyToAll) => UserQueue.Enqueue((EtoExistingFileDialog d) =>
	{
		d.Children.OfType<CheckBox>().Single().Checked = applyToAll;
		d.Children.OfType<Button>().Single(b => b.Text == button).PerformClick();
	});

	[Fact]
	public void Existing_files_are_replaced_skipped_or_cancel_the_export()
	{
		NewPack();
		var folder = Directory.CreateTempSubdirectory("pack-").FullName;
		var names = new[] { "A-101_Plan-Level-1", "A-102_Section-A", "A-103_Elevation" };
		// Layouts are numbered from 1; with no project settings, names hold only the layout name,
		// title, revision and date.
		string File1(int i) => Path.Combine(folder, $"{names[i - 1]}_{S.Draft}_20240506.pdf");
		var combined = Path.Combine(folder, $"{S.Combined}_20240506.pdf");
		bool Old(string f) => File.ReadAllText(f) == "old";
		void MarkOld() { foreach (var f in Directory.GetFiles(folder)) File.WriteAllText(f, "old"); }
		// Handlers run in queue order: first the export dialog's answer, then one per overwrite
		// prompt. Returns the number of overwrite prompts shown.
		int Run(RhinoPageView[] selected, string button, PdfIssuePurpose purpose, params Action[] answers)
		{
			UserQueue.Clear();
			Export(folder, button, purpose);
			foreach (var a in answers) a();
			new EtoPackExport(doc, selected).ShowModal();
			return UserQueue.Shown.Count(s => s == "Dialog: " + S.OverwriteFileDialogTitle);
		}

		// Export Selected: the rows of the selected layouts only; no transmittal unless the purpose is Transmit
		Assert.Equal(0, Run(new[] { layouts[0], layouts[2] }, S.ExportSelected, PdfIssuePurpose.Review));
		Assert.False(File.Exists(File1(2)));
		Assert.Empty(Directory.GetFiles(folder, "*.csv"));
		Assert.Equal(2, ReadPdf(combined).Pages);

		// Skip this one; Replace and apply to all: the rest (and the combined PDF) without asking
		MarkOld();
		// Two prompts: the first file is skipped, then Replace with apply-to-all covers file 3 and
		// the combined PDF.
		Assert.Equal(2, Run(layouts, S.ExportPack, PdfIssuePurpose.Transmit, () => Answer(S.Skip, false), () => Answer(S.Replace, true)));
		Assert.True(Old(File1(1)));
		// A2 landscape, 594 by 420 mm, reads as 1684 by 1191 pt.
		Assert.Equal((1, 1684, 1191), ReadPdf(File1(3)));
		Assert.Equal(3, ReadPdf(combined).Pages);

		// Skip and apply to all: nothing is replaced
		MarkOld();
		// A single Skip with apply-to-all answers every later clash.
		Assert.Equal(1, Run(layouts, S.ExportPack, PdfIssuePurpose.Transmit, () => Answer(S.Skip, true)));
		Assert.All(Directory.GetFiles(folder, "*.pdf"), f => Assert.True(Old(f)));

		// Cancel: the export stops; no combined PDF, no transmittal
		foreach (var f in Directory.GetFiles(folder, "*.csv")) File.Delete(f);
		Assert.Equal(1, Run(layouts, S.ExportPack, PdfIssuePurpose.Transmit, () => Answer(S.Cancel, false)));
		Assert.All(Directory.GetFiles(folder, "*.pdf"), f => Assert.True(Old(f)));
		Assert.Empty(Directory.GetFiles(folder, "*.csv"));
		Assert.Contains($"MessageBox: {S.Information}: 0 {S.SuccessfulPdfExport} ({S.Cancel})", UserQueue.Shown);
	}
}
