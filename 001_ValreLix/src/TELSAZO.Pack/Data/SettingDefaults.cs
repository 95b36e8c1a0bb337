/*
 * Supplies the plugin's built-in default values: formats, regex patterns, colours, template paths,
 * layer names, lookup lists, and the scalebar and table-of-contents placeholder settings. Most
 * members are expression-bodied properties, so each read is evaluated again. Localised text is
 * read from the Strings resources at that moment, theme colours check dark mode each time, and
 * arrays and dictionaries are new instances for every caller. The exceptions are three plain
 * static fields, which are shared and writable. No call order is needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Rhino;
using Rhino.Collections;

namespace TELSAZO.Pack.Data;
#pragma warning disable S125
internal class SettingDefaults
{
	#region Internal and Private Constants

	/// <summary>
	/// Used only in the two template paths below, as the folder level between the localised
	/// templates folder and the template file.
	/// </summary>
	private const string RHINO_VERSION_FOLDER = "R8";
	/// <summary>
	/// Is the default table-of-contents filter, through DEFAULT_TOC_PLACEHOLDER_FILTER.
	/// </summary>
	internal const string TOC_FILTER_ALL = "<All>";

	internal const string TOC_FILTER_AUTO_SECTION = "<Auto Section>";

	#endregion

	#region ClassIc Values

	internal static string CURRENT_EULA_VERSION => "2.0";

	internal static string REPORT_ANNOTATION_STYLE_NAME => TELSAZO.Pack.Language.Strings.TELSAZOReportText;

	internal static string PRODUCT_KEY_PLACEHOLDER_TEXT => "____-____-____-____";

	internal static string PRODUCT_KEY_TEXTBOX_FILTER => ">AAAA\\-AAAA\\-AAAA\\-AAAA";

	/// <summary>
	/// The pattern is anchored and case-sensitive: four groups of four uppercase letters or digits
	/// joined by hyphens. "AB12-CD34-EF56-GH78" matches, but a lowercase key or one with spaces
	/// does not. It has the same 19-character shape as the placeholder text.
	/// </summary>
	internal static string PRODUCT_KEY_PATTERN => "^[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$";

	internal static string DEFAULT_REVISION_CODE => "P1";

	internal static string LANGUAGE_OVERRIDE => TELSAZO.Pack.Language.Strings.LanguageAutomatic;

	/// <summary>
	/// Lowercases and trims the localised word, then wraps it in parentheses. A resource of "
	/// Varies " becomes "(varies)". AUTO_TAG is built the same way.
	/// </summary>
	internal static string VARIES => $"({TELSAZO.Pack.Language.Strings.Varies.ToLower().Trim()})";

	internal static bool LOCK_DETAIL_VIEWS_ON_OPEN => true;

	internal static UnitScheme UNIT_SCHEME => UnitScheme.Metric;

	internal static string KEY_PLAN_IDENTIFIER => TELSAZO.Pack.Language.Strings.KeyPlan.ToUpper();

	internal static string PART_PLAN_IDENTIFIER => TELSAZO.Pack.Language.Strings.PartPlan.ToUpper();
	/// <summary>
	/// Gives a four-digit year, month and day with no separators, so these names sort by date when
	/// sorted as text.
	/// </summary>
	internal static string FILE_DATE_FORMAT => "yyyyMMdd";

	/// <summary>
	/// A static field rather than a property, so one mutable value is shared by every reader.
	/// </summary>
	internal static char FILE_NAME_PART_SEPARATOR = '_';

	/// <summary>
	/// A negated character class. It matches each character that is not a letter, digit, space,
	/// hyphen, underscore, ampersand or parenthesis. In "A/B:1" it matches "/" and ":".
	/// </summary>
	internal static string REGEX_SAFE_FILE_CHARACTER_PATTERN = @"[^a-zA-Z0-9 \-_&()]";

	/// <summary>
	/// The pattern is anchored and uses "*", so an empty string matches. "A1b" passes and "A-1"
	/// fails.
	/// </summary>
	internal static string REGEX_TAG_CHARACTER_PATTERN = "^[a-zA-Z0-9]*$";

	internal static string TALLY_EMPTY => "--";

	/// <summary>
	/// Composite format for string.Format. string.Format(SCALE_TEMPLATE, 100, "A1") gives "1:100 @
	/// A1". The detail template below takes one extra argument in front.
	/// </summary>
	internal static string SCALE_TEMPLATE => "1:{0} @ {1}";

	internal static string DETAIL_SCALE_TEMPLATE => "{0} 1:{1} @ {2}";

	/// <summary>
	/// Custom numeric format with at most two decimals and trailing zeros dropped: 2.5 gives "2.5",
	/// 100 gives "100" and 1.256 gives "1.26".
	/// </summary>
	internal static string DETAIL_SCALE_FORMAT_STRING => "0.##";

	internal static string NTS => TELSAZO.Pack.Language.Strings.NTS.ToUpper() ?? "";

	internal static string AUTO_TAG => $"({TELSAZO.Pack.Language.Strings.Auto.ToLower().Trim()})";

	internal static Eto.Drawing.Color COLOUR_WARNING => Eto.Drawing.Colors.Red;

	internal static Eto.Drawing.Color COLOUR_DISABLED => TELSAZO.Pack.Utilities.ThemeManager.DisabledBackground;

	internal static Eto.Drawing.Color COLOUR_ACTIVE => Eto.Drawing.SystemColors.ControlBackground;

	/// <summary>
	/// Checked on every read so it follows the current theme: a darker blue on a light theme, a
	/// lighter blue on a dark one. The detached colour below follows the same rule.
	/// </summary>
	internal static Eto.Drawing.Color COLOUR_TEMPLATE_ATTACHED
	{
		get
		{
			if (!TELSAZO.Pack.Utilities.ThemeManager.IsDarkMode)
			{
				return Eto.Drawing.Colors.MediumBlue;
			}

			return Eto.Drawing.Colors.LightSkyBlue;
		}
	}

	internal static Eto.Drawing.Color COLOUR_TEMPLATE_DETACHED
	{
		get
		{
			if (!TELSAZO.Pack.Utilities.ThemeManager.IsDarkMode)
			{
				return Eto.Drawing.Colors.DarkGray;
			}

			return Eto.Drawing.Colors.LightGrey;
		}
	}

	internal static string INSTANCE_DEFINTITION_NAME_PREFIX => $"{string.Empty}";

	/// <summary>
	/// Points at the metric template, which matches the metric UNIT_SCHEME. The imperial path is
	/// kept separately.
	/// </summary>
	internal static string TEMPLATE_FILE_PATH => METRIC_TEMPLATE_FILE_PATH;

	/// <summary>
	/// Built under the current user's application-data folder. Because one folder name comes from
	/// localised text, changing the UI language changes the resolved path.
	/// </summary>
	internal static string METRIC_TEMPLATE_FILE_PATH => Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
		"DOCOlab",
		"ValreLix",
		TELSAZO.Pack.Language.Strings.TemplatesFolder,
		RHINO_VERSION_FOLDER,
		"default_template_metric.3dm");

	internal static string IMPERIAL_TEMPLATE_FILE_PATH => Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
		"DOCOlab",
		"ValreLix",
		TELSAZO.Pack.Language.Strings.TemplatesFolder,
		RHINO_VERSION_FOLDER,
		"default_template_imperial.3dm");

	/// <summary>
	/// The default of 5 lies within the bounds of 1 and 20 declared next to it.
	/// </summary>
	internal static int TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE => 5;

	internal static int TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MIN => 1;

	internal static int TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MAX => 20;

	internal static Guid DEFAULT_TITLE_BLOCK_INSTANCE_DEFINITION_ID => Guid.Empty;

	internal static Guid DEFAULT_LABEL_INSTANCE_DEFINITION_ID => Guid.Empty;

	internal static Guid DEFAULT_NORTH_ARROW_INSTANCE_DEFINITION_ID => Guid.Empty;

	internal static Guid DEFAULT_STAMP_INSTANCE_DEFINITION_ID => Guid.Empty;

	internal static string TITLE_BLOCK_LAYER_NAME => TELSAZO.Pack.Language.Strings.TitleBlock;

	internal static string KEYPLAN_OUTLINE_LAYER_NAME => TELSAZO.Pack.Language.Strings.KeyplanOutlineLayerName;

	internal static string KEYPLAN_MATCHLINE_LAYER_NAME => TELSAZO.Pack.Language.Strings.KeyplanMatchlineLayerName;

	internal static string KEYPLAN_LABEL_LAYER_NAME => TELSAZO.Pack.Language.Strings.KeyplanLabelLayerName;

	internal static string DETAIL_LAYER_NAME => TELSAZO.Pack.Language.Strings.DetailLayerName;

	internal static string TOC_TEXT_LAYER_NAME => TELSAZO.Pack.Language.Strings.TOCTextLayerName;

	internal static string TOC_BORDER_LAYER_NAME => TELSAZO.Pack.Language.Strings.TOCBorderLayerName;

	internal static string TOC_UNDERLINE_LAYER_NAME => TELSAZO.Pack.Language.Strings.TOCUnderlineLayerName;

	internal static bool PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE => true;

	internal static uint DEFAULT_SCALEBAR_PLACEHOLDER_INDEX => 0;

	internal static ScalebarTargetUnits DEFAULT_SCALEBAR_TARGET_UNITS => ScalebarTargetUnits.Meters;

	internal static double DEFAULT_SCALEBAR_PLACEHOLDER_TARGET_PAPER_WIDTH => 100;

	internal static int DEFAULT_SCALEBAR_PLACEHOLDER_TARGET_STOPS => 4;

	internal static double DEFAULT_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT => 2.4;

	/// <summary>
	/// A separate literal, not derived from DEFAULT_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT, so changing
	/// one leaves the other as it is.
	/// </summary>
	internal static double DEFAULT_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_PT => 6.80315;

	internal static ScalebarStyle DEFAULT_SCALEBAR_PLACEHOLDER_STYLE => ScalebarStyle.StaggeredBlock;

	internal static double DEFAULT_SCALEBAR_PLACEHOLDER_BAR_HEIGHT => 3;

	internal static string DEFAULT_DETAIL_TYPE => "";

	internal static bool DEFAULT_IGNORE_SCALE => false;

	/// <summary>
	/// DirectoryInfo.FullName returns the desktop folder as an absolute path. It is re-read on
	/// every access.
	/// </summary>
	internal static string DEFAULT_PACK_EXPORT_FOLDER => new DirectoryInfo(
			Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
		.FullName;

	/// <summary>
	/// Codes are not unique: three phases share "CD" and differ only in display text. Building a
	/// dictionary keyed on the code would collide, and a first-match lookup by code returns the
	/// tender entry.
	/// </summary>
	internal static KeyValuePair<string, string>[] DOCUMENTATION_PHASES => new[]
	{
		new KeyValuePair<string, string>("TP", TELSAZO.Pack.Language.Strings.TownPlanning.ToUpper()),
		new KeyValuePair<string, string>("SK", TELSAZO.Pack.Language.Strings.SketchPackage.ToUpper()),
		new KeyValuePair<string, string>("DD", TELSAZO.Pack.Language.Strings.DesignDevelopment.ToUpper()),
		new KeyValuePair<string, string>("CD", TELSAZO.Pack.Language.Strings.TenderPackage.ToUpper()),
		new KeyValuePair<string, string>("CD", TELSAZO.Pack.Language.Strings.ConstructionPackage.ToUpper()),
		new KeyValuePair<string, string>("CD", TELSAZO.Pack.Language.Strings.ConstructionManagement.ToUpper())
	};

	/// <summary>
	/// L7 and L8 show the same localised text, so display values repeat while the codes stay
	/// distinct.
	/// </summary>
	internal static KeyValuePair<string, string>[] DRAWING_CATEGORIES => new[]
	{
		new KeyValuePair<string, string>("L0", TELSAZO.Pack.Language.Strings.General.ToUpper()),
		new KeyValuePair<string, string>("L1", TELSAZO.Pack.Language.Strings.Plans.ToUpper()),
		new KeyValuePair<string, string>("L2", TELSAZO.Pack.Language.Strings.Elevations.ToUpper()),
		new KeyValuePair<string, string>("L3", TELSAZO.Pack.Language.Strings.Sections.ToUpper()),
		new KeyValuePair<string, string>("L4", TELSAZO.Pack.Language.Strings.LargeScalePlansElevationsSections.ToUpper()),
		new KeyValuePair<string, string>("L5", TELSAZO.Pack.Language.Strings.Details.ToUpper()),
		new KeyValuePair<string, string>("L6", TELSAZO.Pack.Language.Strings.SchedulesAndDiagrams.ToUpper()),
		new KeyValuePair<string, string>("L7", TELSAZO.Pack.Language.Strings.UserDefined.ToUpper()),
		new KeyValuePair<string, string>("L8", TELSAZO.Pack.Language.Strings.UserDefined.ToUpper()),
		new KeyValuePair<string, string>("L9", TELSAZO.Pack.Language.Strings.IsometricPerspectiveAndPhotos.ToUpper())
	};

	/// <summary>
	/// Array.Sort uses the default string comparer, which is culture-sensitive. The result is
	/// therefore in localised alphabetical order, not declaration order, and the key plan and part
	/// plan identifiers are not guaranteed to come first.
	/// </summary>
	internal static string[] DETAIL_TYPES
	{
		get
		{
			var types = new[]
			{
				SettingDefaults.KEY_PLAN_IDENTIFIER,
				SettingDefaults.PART_PLAN_IDENTIFIER,
				TELSAZO.Pack.Language.Strings.Section.ToUpper(),
				TELSAZO.Pack.Language.Strings.Elevation.ToUpper(),
				TELSAZO.Pack.Language.Strings.Plan.ToUpper(),
				TELSAZO.Pack.Language.Strings.SitePlan.ToUpper(),
				TELSAZO.Pack.Language.Strings.Legend.ToUpper(),
				TELSAZO.Pack.Language.Strings.Detail.ToUpper(),
				TELSAZO.Pack.Language.Strings.Perspective.ToUpper(),
				TELSAZO.Pack.Language.Strings.Axonometric.ToUpper(),
				TELSAZO.Pack.Language.Strings.Diagram.ToUpper(),
				TELSAZO.Pack.Language.Strings.Note.ToUpper()
			};
			Array.Sort(types);
			return types;
		}
	}

	/// <summary>
	/// A new array on every read, so callers may change their copy without affecting others.
	/// </summary>
	internal static string[] DRAWING_REGISTER_COMMENTS => new[]
	{
		TELSAZO.Pack.Language.Strings.Review.ToUpper(),
		TELSAZO.Pack.Language.Strings.Draft.ToUpper(),
		TELSAZO.Pack.Language.Strings.Issue.ToUpper()
	};

	internal static DrawingIdentificationMode DRAWING_IDENTIFICATION_MODE => DrawingIdentificationMode.Simple;

	internal static double DEFAULT_TOC_PLACEHOLDER_MIN_TABLE_WIDTH => 200;

	internal static bool DEFAULT_TOC_PLACEHOLDER_INCLUDE_HEADER_ROW => true;

	internal static bool DEFAULT_TOC_PLACEHOLDER_INCLUDE_TITLE => true;

	internal static bool DEFAULT_TOC_PLACEHOLDER_INCLUDE_DESCRIPTION => false;

	internal static Common.RhinoTables.TableRowUnderline DEFAULT_TOC_PLACEHOLDER_UNDERLINE_STYLE =>
		Common.RhinoTables.TableRowUnderline.FullStrongLine;

	/// <summary>
	/// Tied to the scalebar text height of 2.4, so changing that value also changes the
	/// table-of-contents base font size.
	/// </summary>
	internal static double DEFAULT_TOC_PLACEHOLDER_BASE_FONT_SIZE_PAPER_UNITS =>
		DEFAULT_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT;

	internal static bool DEFAULT_TOC_PLACEHOLDER_DRAW_BORDER => false;

	internal static double DEFAULT_TOC_PLACEHOLDER_CELL_PADDING => 1.5;

	internal static double DEFAULT_TOC_PLACEHOLDER_CHROME_PADDING => 1.5;

	internal static bool DEFAULT_TOC_PLACEHOLDER_FORCE_UPPER_CASE => false;

	internal static double DEFAULT_TOC_PLACEHOLDER_SECTION_HEIGHT_MULTIPLIER => 1.2;

	internal static bool DEFAULT_TOC_PLACEHOLDER_SECTION_BOLD => true;

	internal static string DEFAULT_TOC_PLACEHOLDER_SECTION_FONT_NAME => string.Empty;

	internal static double DEFAULT_TOC_PLACEHOLDER_DATA_HEIGHT_MULTIPLIER => 1;

	internal static string DEFAULT_TOC_PLACEHOLDER_DATA_FONT_NAME => string.Empty;

	internal static bool DEFAULT_TOC_PLACEHOLDER_SHOW_SCALE_COLUMN => true;

	internal static bool DEFAULT_TOC_PLACEHOLDER_SHOW_REVISION_COLUMN => true;

	internal static double DEFAULT_TOC_PLACEHOLDER_HEADER_HEIGHT_MULTIPLIER => 1.1;

	internal static string DEFAULT_TOC_PLACEHOLDER_HEADER_FONT_NAME => string.Empty;

	internal static bool DEFAULT_TOC_PLACEHOLDER_HEADER_BOLD => false;

	internal static double DEFAULT_TOC_PLACEHOLDER_TABLE_TITLE_HEIGHT_MULTIPLIER => 1.6;

	internal static string DEFAULT_TOC_PLACEHOLDER_TABLE_TITLE_FONT_NAME => string.Empty;

	internal static bool DEFAULT_TOC_PLACEHOLDER_TABLE_TITLE_BOLD => false;

	internal static double DEFAULT_TOC_PLACEHOLDER_TABLE_DESCRIPTION_HEIGHT_MULTIPLIER => 0.9;

	internal static string DEFAULT_TOC_PLACEHOLDER_TABLE_DESCRIPTION_FONT_NAME => string.Empty;

	internal static bool DEFAULT_TOC_PLACEHOLDER_TABLE_DESCRIPTION_BOLD => false;

	internal static string DEFAULT_TOC_PLACEHOLDER_FILTER => TOC_FILTER_ALL;

	internal static bool DEFAULT_TOC_PLACEHOLDER_SHOW_SECTION_ROW_WHEN_FILTERED => false;

	internal static string DEFAULT_GENERATED_TOC_RESOLVED_FILTER => string.Empty;

	/// <summary>
	/// Returns a new, empty ArchivableDictionary on each access, so no two callers share one
	/// instance.
	/// </summary>
	internal static ArchivableDictionary RHINO_PAGE_VIEW_USER_DATA => new ArchivableDictionary();

	#endregion
}
#pragma warning restore S125
