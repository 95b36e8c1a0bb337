/*
 * Collects the text keys used for stored settings and metadata entries as one internal static
 * class. Each member is a get-only property that returns a fixed string literal. Nothing is
 * computed or cached, so every read yields the same interned string. The literal, not the property
 * name, is the key text, and in several members the two differ in wording or case.
 */
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;

namespace TELSAZO.Pack.Data
{
    /// <summary>
    /// Only code in this assembly can read these members. A new key must not reuse the text of an
    /// existing one, or two properties would name the same entry.
    /// </summary>
    internal static class SettingKeys
    {
        /// <summary>
        /// Some property names end in _KEY and some do not; the suffix has no effect, and only the
        /// returned literal matters.
        /// </summary>
        internal static string EULA_ACCEPTANCE_KEY => "EULAAcceptanceMetadata";
        internal static string LAST_USED_PLUGIN_VERSION_KEY => "LastUsedPluginVersion";
        internal static string LANGUAGE_OVERRIDE_KEY => "LanguageOverride";
        /// <summary>
        /// Unlike its neighbours, this literal itself ends in "Key", and that text has to be kept
        /// exactly as written.
        /// </summary>
        internal static string REPORT_ANNOTATION_STYLE_ID_KEY => "ReportAnnotationStyleIdKey";
        internal static string DYNAMIC_GEOMETRY_TYPE => "DynamicGeometryType";

        /// <summary>
        /// Several properties in this group share the DEFAULT_ prefix, and their literals begin
        /// with "Default". SHEET_CATEGORY_KEY, UNIT_SCHEME_KEY and TEMPLATE_FILE_PATH_KEY sit with
        /// them but do not follow that pattern.
        /// </summary>
        internal static string DEFAULT_REVISION_CODE_KEY => "DefaultRevisionCode";
        internal static string DEFAULT_LABEL_INSTANCE_DEFINITION_ID_KEY => "DefaultLabelInstanceDefinitionId";
        internal static string DEFAULT_TITLE_BLOCK_INSTANCE_DEFINITION_ID_KEY => "DefaultTitleBlockInstanceDefinitionId";
        internal static string DEFAULT_STAMP_INSTANCE_DEFINITION_ID_KEY => "DefaultStampInstanceDefinitionId";
        internal static string SHEET_CATEGORY_KEY => "SheetCategory";
        internal static string UNIT_SCHEME_KEY => "UnitScheme";
        /// <summary>
        /// This key is separate from the metric and imperial path keys that follow and from
        /// SOURCE_TEMPLATE_FILE_PATH_KEY. Four distinct strings name template paths.
        /// </summary>
        internal static string TEMPLATE_FILE_PATH_KEY => "TemplateFilePath";

        internal static string METRIC_TEMPLATE_FILE_PATH_KEY => "MetricTemplateFilePath";
        internal static string IMPERIAL_TEMPLATE_FILE_PATH_KEY => "ImperialTemplateFilePath";
        internal static string NORTH_ARROW_INSTANCE_DEFINITION_ID_KEY => "NorthArrowInstanceDefinitionId";
        /// <summary>
        /// The literal spells "TitleBlock" with a capital B, while
        /// TEMPLATE_TITLE_BLOCK_LAYER_ID_KEY uses "Titleblock". Ordinal string equality treats
        /// these spellings as different.
        /// </summary>
        internal static string TITLE_BLOCK_LAYER_NAME_KEY => "TitleBlockLayerName";
        /// <summary>
        /// The property name includes TEMPLATE but the literal omits "Template", so searching
        /// stored data for the property name's wording will not find this key.
        /// </summary>
        internal static string PREVENT_TEMPLATE_INSTANCE_DEFINITION_PURGE_KEY => "PreventInstanceDefinitionPurge";

        internal static string DOCUMENTATION_PHASES_KEY => "DocumentationPhases";
        internal static string DRAWING_CATEGORIES_KEY => "DrawingCategories";
        /// <summary>
        /// "DetailTypes" differs from DETAIL_TYPE_KEY's "DetailType" only by the trailing s, so the
        /// two keys must not be swapped.
        /// </summary>
        internal static string DETAIL_TYPES_KEY => "DetailTypes";
        internal static string DRAWING_REGISTER_COMMENTS_KEY => "DrawingRegisterComments";
        internal static string INSTANCE_DEFINITION_NAME_PREFIX_KEY => "InstanceDefinitionNamePrefix";

        /// <summary>
        /// The keys in this group carry no shared prefix in their literals; they are grouped only
        /// by their position in the class.
        /// </summary>
        internal static string RHINO_PAGE_VIEW_USER_DATA_KEY => "RhinoPageViewUserData";
        internal static string ASSOCIATED_INSTANCE_DEFINITION_ID_KEY => "AssociatedInstanceDefinitionId";
        internal static string ASSOCIATED_RHINO_PAGE_VIEW_ID_KEY => "AssociatedRhinoPageViewId";
        internal static string LAYOUT_INDEX_INSTANCE_DEFINITION_KEY => "LayoutIndexInstanceDefinition";
        internal static string PACK_EXPORT_FOLDER_KEY => "PackExportFolder";
        internal static string SOURCE_TEMPLATE_FILE_PATH_KEY => "SourceTemplateFilePath";
        internal static string GENERATED_TIME_STAMP_KEY => "GeneratedTimeStamp";
        internal static string TEMPLATE_LAST_SEEN_WRITE_TIME_UTC_KEY => "TemplateLastSeenWriteTimeUtc";
        /// <summary>
        /// The literal begins with "Generated" like GENERATED_TIME_STAMP_KEY and
        /// GENERATED_TOC_RESOLVED_FILTER_KEY. It is distinct from TOC_INSTANCE_DEFINITION_ID_KEY
        /// and from the TEMPLATE_TOC_PLACEHOLDER_ keys.
        /// </summary>
        internal static string GENERATED_TOC_SOURCE_PLACEHOLDER_ID_KEY => "GeneratedTOCSourcePlaceholderId";

        /// <summary>
        /// "DynamicIdentifier" is a different key from DYNAMIC_FIELD_IDENTIFIER_KEY's
        /// "DynamicFieldIdentifier".
        /// </summary>
        internal static string DYNAMIC_IDENTIFIER_KEY => "DynamicIdentifier";

        /// <summary>
        /// Address lines come in numbered slots 1 to 3, one set for the project and one for the
        /// client. The custom slots 1 to 3 follow the same numbering in both the property name and
        /// the literal.
        /// </summary>
        internal static string PROJECT_NAME_KEY => "ProjectName";
        internal static string PROJECT_ADDRESS_1_KEY => "ProjectAddress1";
        internal static string PROJECT_ADDRESS_2_KEY => "ProjectAddress2";
        internal static string PROJECT_ADDRESS_3_KEY => "ProjectAddress3";
        internal static string CLIENT_ADDRESS_1_KEY => "ClientAddress1";
        internal static string CLIENT_ADDRESS_2_KEY => "ClientAddress2";
        internal static string CLIENT_ADDRESS_3_KEY => "ClientAddress3";
        internal static string PROJECT_CUSTOM_1_KEY => "ProjectCustom1";
        internal static string PROJECT_CUSTOM_2_KEY => "ProjectCustom2";
        internal static string PROJECT_CUSTOM_3_KEY => "ProjectCustom3";
        internal static string PROJECT_CLIENT_KEY => "ProjectClient";
        internal static string PROJECT_IDENTIFIER_KEY => "ProjectIdentifier";
        internal static string PROJECT_DEFAULT_DETAIL_INSTANCE_DEFINITION_ID_KEY => "ProjectDefaultDetailInstanceDefinitionId";
        /// <summary>
        /// The property says PHASE_DESCRIPTION but the literal is "ProjectPackageType". Renaming
        /// the property keeps the key, while editing the literal gives a different key.
        /// </summary>
        internal static string PROJECT_PHASE_DESCRIPTION_KEY => "ProjectPackageType";
        /// <summary>
        /// Here too the literal, "ProjectPackageStageCode", does not match the property's
        /// PHASE_CODE wording. PROJECT_PHASE_KVP_KEY is a third, separate key.
        /// </summary>
        internal static string PROJECT_PHASE_CODE_KEY => "ProjectPackageStageCode";
        internal static string PROJECT_PHASE_KVP_KEY => "ProjectPhaseKVP";
        internal static string PROJECT_TAG_KEY => "ProjectTag";

        internal static string TOC_INSTANCE_DEFINITION_ID_KEY => "TOCInstanceDefinitionId";

        /// <summary>
        /// CURRENT and PREVIOUS are two independent keys, and nothing in this class links their
        /// values.
        /// </summary>
        internal static string DETAIL_CURRENT_ID_KEY => "DetailCurrentId";
        internal static string DETAIL_PREVIOUS_ID_KEY => "DetailPreviousId";
        internal static string DETAIL_IDENTIFIER_KEY => "DetailIdentifier";
        internal static string DETAIL_LABEL_PARENT_VIEW_ID_KEY => "DetailLabelParentViewId";
        internal static string DETAIL_NAME_KEY => "DetailName";
        internal static string DETAIL_SHOW_KEY => "DetailShow";
        /// <summary>
        /// The property name starts with SOURCE_TEMPLATE but the literal starts with "Detail", so
        /// the text to look for in stored data is "DetailTemplateInstanceDefinitionId".
        /// </summary>
        internal static string SOURCE_TEMPLATE_INSTANCE_DEFINITION_ID_KEY => "DetailTemplateInstanceDefinitionId";
        internal static string DETAIL_PARENT_ID_KEY => "DetailParentId";

        internal static string DYNAMIC_FIELD_IDENTIFIER_KEY => "DynamicFieldIdentifier";

        internal static string KEYPLAN_IDENTIFIER_KEY => "KeyPlanIdentifier";

        internal static string PART_PLAN_IDENTIFIER_KEY => "PartPlanIdentifier";

        internal static string INITIAL_LAYOUT_NAME_KEY => "InitialLayoutName";

        internal static string LOCK_DETAIL_VIEWS_ON_OPEN_KEY => "LockDetailViewsOnOpen";

        internal static string PACK_CONTENT_TYPE_KEY => "PackContentType";
        /// <summary>
        /// This property has no _KEY suffix, like DYNAMIC_GEOMETRY_TYPE and the AEC_ members, but
        /// its literal is a key all the same.
        /// </summary>
        internal static string DRAWING_IDENTIFICATION_MODE => "DrawingIdentificationMode";

        /// <summary>
        /// These three literals begin with a lower-case "layout", while every other literal here
        /// starts with a capital. Ordinal comparison treats "layoutCustom1" and "LayoutCustom1" as
        /// different strings.
        /// </summary>
        internal static string LAYOUT_CUSTOM_1_KEY => "layoutCustom1";
        internal static string LAYOUT_CUSTOM_2_KEY => "layoutCustom2";
        internal static string LAYOUT_CUSTOM_3_KEY => "layoutCustom3";

        /// <summary>
        /// The template keys give each numbered custom slot, 1 to 3, a Show key and a Label key,
        /// for both layout and project. That makes twelve literals that share "Template" and differ
        /// only by slot number and suffix.
        /// </summary>
        internal static string TEMPLATE_LAYOUT_CUSTOM_1_SHOW_KEY => "TemplateLayoutCustom1Show";
        internal static string TEMPLATE_LAYOUT_CUSTOM_2_SHOW_KEY => "TemplateLayoutCustom2Show";
        internal static string TEMPLATE_LAYOUT_CUSTOM_3_SHOW_KEY => "TemplateLayoutCustom3Show";

        internal static string TEMPLATE_LAYOUT_CUSTOM_1_LABEL_KEY => "TemplateLayoutCustom1Label";
        internal static string TEMPLATE_LAYOUT_CUSTOM_2_LABEL_KEY => "TemplateLayoutCustom2Label";
        internal static string TEMPLATE_LAYOUT_CUSTOM_3_LABEL_KEY => "TemplateLayoutCustom3Label";

        internal static string TEMPLATE_PROJECT_CUSTOM_1_SHOW_KEY => "TemplateProjectCustom1Show";
        internal static string TEMPLATE_PROJECT_CUSTOM_2_SHOW_KEY => "TemplateProjectCustom2Show";
        internal static string TEMPLATE_PROJECT_CUSTOM_3_SHOW_KEY => "TemplateProjectCustom3Show";

        internal static string TEMPLATE_PROJECT_CUSTOM_1_LABEL_KEY => "TemplateProjectCustom1Label";
        internal static string TEMPLATE_PROJECT_CUSTOM_2_LABEL_KEY => "TemplateProjectCustom2Label";
        internal static string TEMPLATE_PROJECT_CUSTOM_3_LABEL_KEY => "TemplateProjectCustom3Label";

        /// <summary>
        /// Every literal from here through the TOC border and underline layer keys begins with
        /// "Template".
        /// </summary>
        internal static string TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_KEY => "TemplateNumberOfRevisionRowsToTranspose";
        internal static string TEMPLATE_CREATED_BY_PLUGIN_VERSION_KEY => "TemplateCreatedByPluginVersion";
        internal static string TEMPLATE_UNIT_SYSTEM_KEY => "TemplateUnitSystem";
        internal static string TEMPLATE_PAPER_SIZE_HEIGHT_KEY => "TemplatePaperSizeHeight";
        internal static string TEMPLATE_PAPER_SIZE_WIDTH_KEY => "TemplatePaperSizeWidth";
        internal static string TEMPLATE_PAPER_SIZE_CODE_KEY => "TemplatePaperSizeCode";
        internal static string TEMPLATE_OBJECT_CATEGORY_KEY => "TemplateObjectCategory";
        /// <summary>
        /// The literal has a lower-case b in "Titleblock", unlike TITLE_BLOCK_LAYER_NAME_KEY's
        /// "TitleBlockLayerName".
        /// </summary>
        internal static string TEMPLATE_TITLE_BLOCK_LAYER_ID_KEY => "TemplateTitleblockLayerId";
        internal static string TEMPLATE_KEYPLAN_OUTLINE_LAYER_ID_KEY => "TemplateKeyplanOutlineLayerId";
        internal static string TEMPLATE_KEYPLAN_MATCHLINE_LAYER_ID_KEY => "TemplateKeyplanMatchlineLayerId";
        internal static string TEMPLATE_KEYPLAN_LABEL_LAYER_ID_KEY => "TemplateKeyplanLabelLayerId";
        internal static string TEMPLATE_DETAIL_LAYER_ID_KEY => "TemplateDetailLayerId";
        internal static string TEMPLATE_TOC_TEXT_LAYER_ID_KEY => "TemplateTOCTextLayerId";
        internal static string TEMPLATE_TOC_BORDER_LAYER_ID_KEY => "TemplateTOCBorderLayerId";
        internal static string TEMPLATE_TOC_UNDERLINE_LAYER_ID_KEY => "TemplateTOCUnderlineLayerId";

        /// <summary>
        /// The scale bar placeholder keys share the prefix "TemplateScalebarPlaceholder".
        /// TEXT_HEIGHT and TEXT_HEIGHT_PT are separate keys whose literals differ only by the
        /// trailing "Pt".
        /// </summary>
        internal static string TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_UNITS_KEY => "TemplateScalebarPlaceholderTargetUnits";
        internal static string TEMPLATE_SCALEBAR_PLACEHOLDER_INDEX_KEY => "TemplateScalebarPlaceholderIndex";
        internal static string TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_PAPER_WIDTH_KEY => "TemplateScalebarPlaceholderTargetPaperWidth";
        internal static string TEMPLATE_SCALEBAR_PLACEHOLDER_TARGET_STOPS_KEY => "TemplateScalebarPlaceholderTargetStops";
        internal static string TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_KEY => "TemplateScalebarPlaceholderTextHeight";
        internal static string TEMPLATE_SCALEBAR_PLACEHOLDER_TEXT_HEIGHT_PT_KEY => "TemplateScalebarPlaceholderTextHeightPt";
        internal static string TEMPLATE_SCALEBAR_PLACEHOLDER_STYLE_KEY => "TemplateScalebarPlaceholderStyle";
        internal static string TEMPLATE_SCALEBAR_PLACEHOLDER_BAR_HEIGHT_KEY => "TemplateScalebarPlaceholderBarHeight";
        /// <summary>
        /// "TemplateScale" is a leading substring of every scale bar literal above, so a prefix
        /// match on it would also catch those keys, while exact matching would not.
        /// </summary>
        internal static string TEMPLATE_SCALE_KEY => "TemplateScale";

        /// <summary>
        /// The TOC placeholder keys share the prefix "TemplateTOCPlaceholder". Several of them come
        /// in HEIGHT_MULTIPLIER, FONT_NAME and BOLD sets for the section, data, header, table title
        /// and table description.
        /// </summary>
        internal static string TEMPLATE_TOC_PLACEHOLDER_MIN_TABLE_WIDTH_KEY => "TemplateTOCPlaceholderMinTableWidth";
        internal static string TEMPLATE_TOC_PLACEHOLDER_INCLUDE_HEADER_ROW_KEY => "TemplateTOCPlaceholderIncludeHeaderRow";
        internal static string TEMPLATE_TOC_PLACEHOLDER_INCLUDE_TITLE_KEY => "TemplateTOCPlaceholderIncludeTitle";
        internal static string TEMPLATE_TOC_PLACEHOLDER_INCLUDE_DESCRIPTION_KEY => "TemplateTOCPlaceholderIncludeDescription";
        internal static string TEMPLATE_TOC_PLACEHOLDER_UNDERLINE_STYLE_KEY => "TemplateTOCPlaceholderUnderlineStyle";
        internal static string TEMPLATE_TOC_PLACEHOLDER_BASE_FONT_SIZE_PAPER_UNITS_KEY => "TemplateTOCPlaceholderBaseFontSizePaperUnits";
        internal static string TEMPLATE_TOC_PLACEHOLDER_DRAW_BORDER_KEY => "TemplateTOCPlaceholderDrawBorder";
        internal static string TEMPLATE_TOC_PLACEHOLDER_CELL_PADDING_KEY => "TemplateTOCPlaceholderCellPadding";
        internal static string TEMPLATE_TOC_PLACEHOLDER_CHROME_PADDING_KEY => "TemplateTOCPlaceholderChromePadding";
        internal static string TEMPLATE_TOC_PLACEHOLDER_FORCE_UPPER_CASE_KEY => "TemplateTOCPlaceholderForceUpperCase";
        internal static string TEMPLATE_TOC_PLACEHOLDER_SECTION_HEIGHT_MULTIPLIER_KEY => "TemplateTOCPlaceholderSectionHeightMultiplier";
        internal static string TEMPLATE_TOC_PLACEHOLDER_SECTION_FONT_NAME_KEY => "TemplateTOCPlaceholderSectionFontName";
        internal static string TEMPLATE_TOC_PLACEHOLDER_SECTION_BOLD_KEY => "TemplateTOCPlaceholderSectionBold";
        internal static string TEMPLATE_TOC_PLACEHOLDER_DATA_HEIGHT_MULTIPLIER_KEY => "TemplateTOCPlaceholderDataHeightMultiplier";
        internal static string TEMPLATE_TOC_PLACEHOLDER_DATA_FONT_NAME_KEY => "TemplateTOCPlaceholderDataFontName";
        internal static string TEMPLATE_TOC_PLACEHOLDER_SHOW_SCALE_COLUMN_KEY => "TemplateTOCPlaceholderShowScaleColumn";
        internal static string TEMPLATE_TOC_PLACEHOLDER_SHOW_REVISION_COLUMN_KEY => "TemplateTOCPlaceholderShowRevisionColumn";
        internal static string TEMPLATE_TOC_PLACEHOLDER_HEADER_HEIGHT_MULTIPLIER_KEY => "TemplateTOCPlaceholderHeaderHeightMultiplier";
        internal static string TEMPLATE_TOC_PLACEHOLDER_HEADER_FONT_NAME_KEY => "TemplateTOCPlaceholderHeaderFontName";
        internal static string TEMPLATE_TOC_PLACEHOLDER_HEADER_BOLD_KEY => "TemplateTOCPlaceholderHeaderBold";
        internal static string TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_HEIGHT_MULTIPLIER_KEY => "TemplateTOCPlaceholderTableTitleHeightMultiplier";
        internal static string TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_FONT_NAME_KEY => "TemplateTOCPlaceholderTableTitleFontName";
        internal static string TEMPLATE_TOC_PLACEHOLDER_TABLE_TITLE_BOLD_KEY => "TemplateTOCPlaceholderTableTitleBold";
        internal static string TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_HEIGHT_MULTIPLIER_KEY => "TemplateTOCPlaceholderTableDescriptionHeightMultiplier";
        internal static string TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_FONT_NAME_KEY => "TemplateTOCPlaceholderTableDescriptionFontName";
        internal static string TEMPLATE_TOC_PLACEHOLDER_TABLE_DESCRIPTION_BOLD_KEY => "TemplateTOCPlaceholderTableDescriptionBold";
        internal static string TEMPLATE_TOC_PLACEHOLDER_FILTER_KEY => "TemplateTOCPlaceholderFilter";
        internal static string TEMPLATE_TOC_PLACEHOLDER_SHOW_SECTION_ROW_WHEN_FILTERED_KEY => "TemplateTOCPlaceholderShowSectionRowWhenFiltered";
        /// <summary>
        /// Unlike its neighbours, this literal starts with "Generated" rather than
        /// "TemplateTOCPlaceholder", so prefix-based handling of the placeholder keys would not
        /// include it.
        /// </summary>
        internal static string GENERATED_TOC_RESOLVED_FILTER_KEY => "GeneratedTOCResolvedFilter";

        /// <summary>
        /// The literal "IsTELSAZOTemplate" does not follow the property name's wording.
        /// </summary>
        internal static string IS_DOCOTEMPLATE_KEY => "IsTELSAZOTemplate";
        /// <summary>
        /// "Print" and "Tag" are short, unprefixed literals. "Tag" is a different key from
        /// PROJECT_TAG_KEY's "ProjectTag".
        /// </summary>
        internal static string PRINT_KEY => "Print";
        internal static string TAG_KEY => "Tag";

        /// <summary>
        /// The stamp and title block archive keys sit here, while
        /// LABEL_ARCHIVE_INSTANCE_DEFINITION_ID_KEY, with the same literal pattern, is declared
        /// near the end of the class.
        /// </summary>
        internal static string STAMP_ARCHIVE_INSTANCE_DEFINITION_ID_KEY => "StampArchiveInstanceDefinitionId";
        internal static string TITLEBLOCK_ARCHIVE_INSTANCE_DEFINITION_ID_KEY => "TitleblockArchiveInstanceDefinitionId";
        internal static string NORTH_ANGLE_KEY => "NorthAngle";
        internal static string SHOW_NORTH_KEY => "ShowNorth";
        internal static string DRAWN_BY_KEY => "DrawnBy";
        internal static string CHECKED_BY_KEY => "CheckedBy";
        internal static string APPROVED_BY_KEY => "ApprovedBy";
        /// <summary>
        /// REVISION_OVERRIDE_KEY and ADDRESS_OVERRIDE_KEY are two independent keys; nothing in this
        /// class links them to the revision or address keys above.
        /// </summary>
        internal static string REVISION_OVERRIDE_KEY => "RevisionOverride";
        internal static string ADDRESS_OVERRIDE_KEY => "AddressOverride";

        internal static string DRAWING_REVISION_REGISTRY_KEY => "DrawingRevisionRegistry";

        /// <summary>
        /// The AEC_ properties have no _KEY suffix, and their literals all begin with "AEC".
        /// </summary>
        internal static string AEC_SITE => "AECSite";
        internal static string AEC_LOCATION => "AECLocation";
        internal static string AEC_SERIES => "AECSeries";
        internal static string AEC_ZONE => "AECZone";
        internal static string AEC_LEVEL => "AECLevel";
        internal static string AEC_DISCIPLINE => "AECDiscipline";
        internal static string AEC_TYPE => "AECType";

        internal static string LABEL_ARCHIVE_INSTANCE_DEFINITION_ID_KEY => "LabelArchiveInstanceDefinitionId";
        internal static string ASSOCIATED_DETAIL_VIEW_OBJECT_ID_KEY => "AssociatedDetailViewObjectId";
        /// <summary>
        /// "DetailType" is a separate key from DETAIL_TYPES_KEY's plural "DetailTypes".
        /// </summary>
        internal static string DETAIL_TYPE_KEY => "DetailType";
        internal static string IGNORE_SCALE_KEY => "IgnoreScale";
    }
}
