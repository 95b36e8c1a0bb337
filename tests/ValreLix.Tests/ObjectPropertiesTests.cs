/*
 * Drives the ValreLix page of the Properties panel through its private controls and checks what
 * each edit writes to two selected details on one layout. The constructor builds a fresh document
 * with both details selected and the EULA accepted, so every test starts from the same state.
 * Controls are found by field name via reflection, and typed edits are committed by raising lost
 * focus. The plug-in's private update queue is read directly to confirm that label and scale
 * changes queue an update for each detail. The last test checks that edits are held back until the
 * EULA is accepted.
 */
using System.Reflection;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Hosting;
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Licensing;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using Xunit;

namespace ValreLix.Tests;

/// <summary>The ValreLix page of the Properties panel on two details of a layout.</summary>
public class ObjectPropertiesTests
{
	readonly RhinoDoc doc;
	readonly DetailViewObject d1, d2;

	public ObjectPropertiesTests()
	{
		// The template cache must be loaded, and the EULA accepted, before the page will store
		// edits. The queue is then cleared so answers left from that prompt don't leak into the
		// tests.
		doc = TestHost.NewDocument();
		Assert.NotNull(TestHost.PlugIn.TemplateFileCache);
		TestHost.AnswerEula(true);
		EULAManagement.EnsureUserHasAcceptedEULA(TestHost.PlugIn);
		UserQueue.Clear();
		var page = doc.Views.AddPageView("A101");
		// The two details sit side by side on the same layout and are both selected, so each edit
		// on the page applies to both.
		d1 = page.AddDetailView("D1", new Point2d(10, 10), new Point2d(100, 100), DefinedViewportProjection.Top);
		d2 = page.AddDetailView("D2", new Point2d(110, 10), new Point2d(200, 100), DefinedViewportProjection.Top);
		d1.Select(true);
		d2.Select(true);
	}

	/// <summary>
	/// Single throws unless exactly one ValreLix page is offered for the current selection.
	/// </summary>
	object Show() => Host.ShowObjectProperties(doc).OfType<EtoObjectPropertiesPage>().Single().PageControl;

	/// <summary>
	/// If a field is renamed, GetField returns null and the call throws a NullReferenceException
	/// rather than failing an assertion.
	/// </summary>
	static T Ctl<T>(object page, string name) => (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

	/// <summary>
	/// Contains compares with Equals, so a freshly built action matches a queued one only if
	/// ObjectQueueAction compares by value.
	/// </summary>
	static bool QueuedUpdate(DetailViewObject dv) =>
		((IEnumerable<ObjectQueueAction>)TestHost.PlugIn.GetType().GetField("sheet_object_update_queue", BindingFlags.Instance | BindingFlags.NonPublic)
			.GetValue(TestHost.PlugIn)).Contains(new ObjectQueueAction(dv, ObjectQueueAction.QueueAction.Update));

	/// <summary>
	/// Raises lost focus after setting the text, as a user leaving the box would; the tests expect
	/// the value to be stored only then.
	/// </summary>
	static void Type(TextBox box, string text) { box.Text = text; box.RaiseLostFocus(); }

	[Fact]
	public void Page_shows_the_selected_details_with_varies_where_they_differ()
	{
		// Identifier and type match on both details, but their names D1 and D2 differ, so only the
		// title shows "(varies)".
		foreach (var dv in new[] { d1, d2 }) { dv.SetDetailIdentifier("A1"); dv.SetDetailType("PLAN"); }
		var page = Show();

		Assert.Equal("(varies)", Ctl<TextBox>(page, "tbTitle").Text);
		Assert.True(Ctl<TextBox>(page, "tbTitle").ReadOnly);
		Assert.Equal("A1", Ctl<TextBox>(page, "tbDetailIdentifier").Text);
		Assert.Equal("PLAN", Ctl<ComboBox>(page, "cbType").Text);
		Assert.Equal("1", Ctl<TextBox>(page, "tbDetailScale").Text);
		Assert.Equal("Detail Label", ((InstanceDefinitionGeometry)Ctl<DropDown>(page, "ddSourceArchiveInstanceDefinition").SelectedValue).Name);

		// With nothing selected, the panel offers no ValreLix page at all.
		doc.Objects.UnselectAll();
		Assert.Empty(Host.ShowObjectProperties(doc).OfType<EtoObjectPropertiesPage>());
	}

	[Fact]
	public void Label_style_is_stored_and_the_label_update_queued()
	{
		var cache = TestHost.PlugIn.TemplateFileCache;
		// Adds a second block definition to the template and tags it as a Label, giving the
		// drop-down another label style to pick.
		cache.AllInstanceDefinitions.Add("Detail Label B", "", Point3d.Origin, new[] { new LineCurve(Point3d.Origin, new Point3d(20, 0, 0)) }, null);
		var other = cache.AllInstanceDefinitions.FindName("Detail Label B");
		other.UserDictionary.SetTemplateObjectCategory(TemplateObjectCategory.Label);

		// The drop-down's keys are definition ids as strings.
		Ctl<DropDown>(Show(), "ddSourceArchiveInstanceDefinition").SelectedKey = other.Id.ToString();

		foreach (var dv in new[] { d1, d2 })
		{
			Assert.Equal(other.Id, dv.Attributes.UserDictionary.GetLabelArchiveInstanceDefinitionId());
			Assert.True(QueuedUpdate(dv));
		}
	}

	[Fact]
	public void Number_is_stored_upper_case_on_every_detail()
	{
		Type(Ctl<TextBox>(Show(), "tbDetailIdentifier"), "a7");
		// Reads each detail back through the document by id, so the check sees the object as the
		// document now holds it.
		Assert.Equal(new[] { "A7", "A7" }, new[] { d1, d2 }.Select(d => doc.Objects.FindId(d.Id).Attributes.UserDictionary.GetDetailIdentifier()));
	}

	[Fact]
	public void Varying_title_is_overridden_after_a_double_click()
	{
		var title = Ctl<TextBox>(Show(), "tbTitle");
		// A varying title is read-only until it is double-clicked; Enter then commits the new
		// title to both details.
		title.RaiseMouseDoubleClick();
		title.Text = "GROUND FLOOR";
		title.RaiseKeyUp(new KeyEventArgs(Keys.Enter));
		Assert.Equal(new[] { "GROUND FLOOR", "GROUND FLOOR" }, new[] { d1, d2 }.Select(d => doc.Objects.FindId(d.Id).Name));
	}

	[Fact]
	public void Detail_type_is_picked_from_the_presets()
	{
		var type = Ctl<ComboBox>(Show(), "cbType");
		type.SelectedValue = "SECTION";
		Assert.Equal(new[] { "SECTION", "SECTION" }, new[] { d1, d2 }.Select(d => d.Attributes.UserDictionary.GetDetailType()));
	}

	[Fact]
	public void Lock_locks_both_projections_and_disables_the_scale()
	{
		var page = Show();
		Ctl<CheckBox>(page, "cbDetailLocked").Checked = true;
		// Locking also disables the scale box, since a locked projection's scale can't be changed.
		Assert.True(d1.DetailGeometry.IsProjectionLocked && d2.DetailGeometry.IsProjectionLocked);
		Assert.False(Ctl<TextBox>(page, "tbDetailScale").Enabled);
	}

	[Fact]
	public void Scale_sets_both_details_and_queues_their_update()
	{
		Type(Ctl<TextBox>(Show(), "tbDetailScale"), "50");
		foreach (var dv in new[] { d1, d2 })
		{
			// Compared to 6 decimal places.
			Assert.Equal(50, dv.GetDetailScale(), 6);
			Assert.True(QueuedUpdate(dv));
		}
	}

	[Fact]
	public void Fractional_scale_typed_with_a_dot_is_read_the_same_in_a_comma_decimal_culture()
	{
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		// de-DE uses a comma as its decimal separator, so a culture-bound parse would misread
		// "12.5". The finally restores the culture so later tests run under the original one.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try { Type(Ctl<TextBox>(Show(), "tbDetailScale"), "12.5"); }
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
		Assert.All(new[] { d1, d2 }, d => Assert.Equal(12.5, d.GetDetailScale(), 6));
	}

	[Fact]
	public void Ignore_scale_is_stored_on_both_details()
	{
		Ctl<CheckBox>(Show(), "cbIgnoreScale").Checked = true;
		Assert.True(d1.Attributes.UserDictionary.GetIgnoreScale() && d2.Attributes.UserDictionary.GetIgnoreScale());
	}

	[Fact]
	public void Add_label_inserts_one_template_label_per_detail_and_selecting_it_shows_its_detail()
	{
		d1.SetDetailIdentifier("A1");
		// One label is inserted per selected detail, so two labels in all, each on the page's main
		// viewport.
		Ctl<Button>(Show(), "btnGenerateLabel").PerformClick();

		var labels = doc.Objects.OfType<InstanceObject>().ToList();
		Assert.Equal(2, labels.Count);
		Assert.All(labels, l => Assert.Equal(doc.Views.GetPageViews()[0].MainViewport.Id, l.Attributes.ViewportId));
		var label = d1.GetLabelInstances().Single();
		Assert.Equal(TemplateObjectCategory.ReportLabel, label.InstanceDefinition.UserDictionary.GetTemplateObjectCategory());
		Assert.Contains(label.InstanceDefinition.GetObjects(), o => o.Geometry is TextEntity);

		doc.Objects.UnselectAll();
		// Selecting only the label brings up its detail's page, which shows d1's identifier.
		label.Select(true);
		Assert.Equal("A1", Ctl<TextBox>(Show(), "tbDetailIdentifier").Text);
	}

	[Fact]
	public void Edits_wait_for_the_eula_and_leave_varying_fields_alone()
	{
		// Deleting the stored acceptance makes the next edit prompt for the EULA again.
		TestHost.PlugIn.Settings.DeleteItem(SettingKeys.EULA_ACCEPTANCE_KEY);
		var number = Ctl<TextBox>(Show(), "tbDetailIdentifier");

		TestHost.AnswerEula(false);
		Type(number, "B2");
		// A declined EULA leaves the identifier at its empty default.
		Assert.Equal("", d1.GetDetailIdentifier());

		TestHost.AnswerEula(true);
		Type(number, "B3");
		Assert.Equal(new[] { "B3", "B3" }, new[] { d1, d2 }.Select(d => d.GetDetailIdentifier()));
		// Names still differ, so a commit from another box leaves the varying title alone.
		Assert.Equal(new[] { "D1", "D2" }, new[] { d1, d2 }.Select(d => doc.Objects.FindId(d.Id).Name));
	}
}
