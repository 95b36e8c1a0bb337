/*
 * Gives a template manager dialog one place to query and update a Rhino document and its template
 * settings. It lists block definitions by template object category, decides which editor groups a
 * category shows, validates a block, cleans user-typed codes and names, and copies a block's
 * stored values to and from a flat field object. Reads go through category lookups and extension
 * getters on each instance definition. ApplyInstanceDefinitionChanges writes every field onto the
 * definition first and then makes one Modify call to commit the name and description.
 * Document-wide settings go to the plug-in's DocumentSettings dictionary, except the notes, which
 * are set on the document itself.
 */
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using RhinoTableUnderline = TELSAZO.Common.RhinoTables.TableRowUnderline;

namespace TELSAZO.Pack.ViewModels
{
    /// <summary>
    /// ViewModel for EtoTemplateManager Dialog.
    /// Encapsulates all Rhino SDK calls per MVVM pattern.
    /// </summary>
    public class EtoTemplateManagerViewModel
    {
        /// <summary>
        /// Document that every query and edit runs against; set once in the constructor and never
        /// reassigned.
        /// </summary>
        private readonly RhinoDoc _doc;

        public EtoTemplateManagerViewModel(RhinoDoc doc)
        {
            // Fails fast with ArgumentNullException, so no later member needs its own null check
            // on _doc.
            _doc = doc ?? throw new ArgumentNullException(nameof(doc));
        }

        /// <summary>
        /// Taken from the plug-in singleton, not derived from _doc here, and re-read on each
        /// access; SaveTemplateSettings and IsValidValreLixTemplate both work on this dictionary.
        /// </summary>
        public ArchivableDictionary DocumentSettings => ValreLixPlugIn.Instance.DocumentSettings;

        public InstanceDefinition[] GetInstanceDefinitionsByCategory(TemplateObjectCategory category)
        {
            // Delegates to an extension on the instance definition table; the array it returns
            // feeds the stamp list, the triage list and the unassigned count.
            return _doc.InstanceDefinitions.FindTemplateObjectCategory(category);
        }

        public IEnumerable<DimensionStyle> GetDimStyles() => _doc.DimStyles;

        public LayerTable GetLayers() => _doc.Layers;

        public List<InstanceDefinitionGeometry> GetStampOptionsWithNone()
        {
            // Builds the stamp picker list, whose first entry is a placeholder.
            var items = new List<InstanceDefinitionGeometry>();
            // Rhino's InstanceDefinition derives from InstanceDefinitionGeometry, so document
            // definitions and the placeholder can share one list.
            foreach (var idef in GetInstanceDefinitionsByCategory(TemplateObjectCategory.Stamp))
                items.Add(idef);

            // The placeholder is a bare InstanceDefinitionGeometry that carries only the localized
            // no-stamp name. It is inserted at index 0 after the loop, so with stamps A and B the
            // list is [NoStamp, A, B], and index 0 stands for no stamp.
            items.Insert(0, new InstanceDefinitionGeometry { Name = Strings.NoStamp });
            return items;
        }

        public InstanceDefinition[] GetTriagedInstanceDefinitions(TemplateObjectCategory? category)
        {
            // A null category means all of them: Enum.GetValues queries each declared category in
            // turn and concatenates the results, so a new enum member is picked up with no change
            // here.
            IEnumerable<InstanceDefinition> allDefs = category == null
                ? Enum.GetValues(typeof(TemplateObjectCategory)).Cast<TemplateObjectCategory>()
                    .SelectMany(c => GetInstanceDefinitionsByCategory(c))
                : GetInstanceDefinitionsByCategory(category.Value);

            // Sort key 0 for definitions whose stored category is Default and 1 for all others,
            // then name with case ignored. A Default block "zeta" and a Stamp block "Alpha" come
            // out as zeta, Alpha; within a group, "b" and "A" come out as A, b.
            return allDefs
                .OrderBy(idef => idef.GetTemplateObjectCategory() != TemplateObjectCategory.Default ? 1 : 0)
                .ThenBy(idef => idef.Name, StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        public int GetUnassignedCount()
        {
            // Counts what the category lookup returns for Default, the category that
            // GetBlockValidationMessage reports as not yet assigned.
            return GetInstanceDefinitionsByCategory(TemplateObjectCategory.Default).Length;
        }

        public string GetTriageDisplayLabel(InstanceDefinition idef)
        {
            // A null selection gives an empty label instead of an exception.
            if (idef == null) return string.Empty;
            var category = idef.GetTemplateObjectCategory();
            // The bracket shows the enum's ToString form, so a Titleblock block named "A1 Sheet"
            // appears as "[Titleblock] A1 Sheet".
            return $"[{category}] {idef.Name}";
        }

        public string GetBlockValidationMessage(InstanceDefinition idef, TemplateObjectCategory category)
        {
            // Returns the first problem found, or null when idef is null or every check passes;
            // the checks run in the order category, name, titleblock defaults, paper size, so only
            // one message comes back.
            if (idef == null) return null;
            // Checks the category argument, not the one stored on idef, so the result follows
            // whatever category the caller passes, even when it differs from the stored one.
            if (category == TemplateObjectCategory.Default)
                return "This block has not been assigned a template object category yet.";
            if (string.IsNullOrWhiteSpace(idef.Name))
                return "This block has no name.";

            // Later checks depend on the same group map that drives the editor; in
            // GetVisibleGroups only Titleblock turns on TitleblockDefaults and PaperSize, so only
            // that category gets the last two checks.
            var groups = GetVisibleGroups(category);
            if (groups.TitleblockDefaults)
            {
                Guid northArrowId = idef.GetNorthArrowInstanceDefinitionId();
                Guid defaultLabelId = idef.GetDefaultLabelInstanceDefinitionId();
                // Passes if either id is set; it fails only when both are Guid.Empty.
                if (northArrowId == Guid.Empty && defaultLabelId == Guid.Empty)
                    return "Titleblock is missing both a North Arrow and Default Label assignment.";
            }

            if (groups.PaperSize)
            {
                var (width, height) = idef.GetPaperSize();
                // Zero or negative in either dimension fails, so 420 by 0 is rejected while 420 by
                // 297 passes.
                if (width <= 0 || height <= 0)
                    return "Paper size has not been set for this titleblock.";
            }

            return null;
        }

        public TemplateObjectGroupVisibility GetVisibleGroups(TemplateObjectCategory category)
        {
            // Starts from a new visibility object and sets flags by category; a value not matched
            // by the switch returns the object as constructed.
            var result = new TemplateObjectGroupVisibility();
            switch (category)
            {
                // Every listed category shows Identity; the cases differ only in the extra groups
                // they add.
                case TemplateObjectCategory.NorthArrow:   result.Identity = true; break;
                case TemplateObjectCategory.DefaultLabel: result.Identity = true; break;
                // Titleblock is the only category with three groups, and ValidationMessage's last
                // two checks key off two of them.
                case TemplateObjectCategory.Titleblock:   result.Identity = true; result.PaperSize = true; result.TitleblockDefaults = true; break;
                case TemplateObjectCategory.Stamp:        result.Identity = true; break;
                // ViewPlaceholder adds the Scale group.
                case TemplateObjectCategory.ViewPlaceholder: result.Identity = true; result.Scale = true; break;
                case TemplateObjectCategory.PictureFrame: result.Identity = true; break;
                // ScalebarPlaceholder and TOC each add their own placeholder group.
                case TemplateObjectCategory.ScalebarPlaceholder: result.Identity = true; result.ScalebarPlaceholder = true; break;
                case TemplateObjectCategory.Barcode:      result.Identity = true; break;
                case TemplateObjectCategory.VectorSymbol: result.Identity = true; break;
                case TemplateObjectCategory.TOC:          result.Identity = true; result.TOCPlaceholder = true; break;
                case TemplateObjectCategory.Figure:       result.Identity = true; break;
                case TemplateObjectCategory.Email:        result.Identity = true; break;
                case TemplateObjectCategory.Default:      result.Identity = true; break;
                case TemplateObjectCategory.LabelA1:      result.Identity = true; break;
                case TemplateObjectCategory.Matrix:       result.Identity = true; break;
            }
            return result;
        }

        public string SanitizeRevisionCode(string value, int maxLength)
        {
            // Null becomes empty; the value is trimmed, then every run of characters outside ASCII
            // letters and digits is removed.
            string cleaned = Regex.Replace((value ?? string.Empty).Trim(), @"[^A-Za-z0-9]+", "");
            // Cuts to maxLength before upper-casing. " rev-a 1 " with maxLength 3 goes to "rev-a
            // 1", then "reva1", then "rev", then "REV". A negative maxLength reaches Substring and
            // throws ArgumentOutOfRangeException.
            return cleaned.Substring(0, Math.Min(maxLength, cleaned.Length)).ToUpper();
        }

        public string SanitizeLayoutName(string value, int maxLength)
        {
            // Also keeps underscore, tilde, hyphen, period and space; the ends are trimmed but
            // inner spaces stay. " ground floor/plan " with maxLength 20 becomes "ground
            // floorplan" and then "GROUND FLOORPLAN".
            string cleaned = Regex.Replace((value ?? string.Empty).Trim(), @"[^A-Za-z0-9_~\-\. ]+", "");
            // Truncation comes after trimming, so a cut can leave a trailing space, as "AB C" with
            // maxLength 3 gives "AB ".
            return cleaned.Substring(0, Math.Min(maxLength, cleaned.Length)).ToUpper();
        }

        public InstanceDefinitionFieldValues ReadInstanceDefinitionValues(InstanceDefinition idef)
        {
            // Null in, null out; otherwise the result is a snapshot whose fields match the
            // parameters ApplyInstanceDefinitionChanges takes, so the dialog can load, edit and
            // write them back.
            if (idef == null) return null;
            // Name and Description come straight from the definition; every other field is read
            // through its own extension getter.
            return new InstanceDefinitionFieldValues
            {
                TemplateObjectCategory = idef.GetTemplateObjectCategory(),
                NorthArrowInstanceDefinitionId = idef.GetNorthArrowInstanceDefinitionId(),
                DefaultLabelInstanceDefinitionId = idef.GetDefaultLabelInstanceDefinitionId(),
                ScalebarTargetUnits = idef.GetScalebarPlaceholderTargetUnits(),
                Name = idef.Name,
                Description = idef.Description,
                Width = idef.GetPaperSize().Item1,
                Height = idef.GetPaperSize().Item2,
                Scale = idef.GetScale(),
                PaperSizeCode = idef.GetPaperSizeCode(),
                ScalebarIndex = idef.GetScalebarPlaceholderIndex(),
                ScalebarTargetPaperWidth = idef.GetScalebarPlaceholderTargetPaperWidth(),
                ScalebarTargetStops = idef.GetScalebarPlaceholderTargetStops(),
                ScalebarTextHeight = idef.GetTemplateScalebarPlaceholderTextHeightPt(),
                ScalebarBarHeight = idef.GetTemplateScalebarPlaceholderBarHeight(),
                ScalebarStyle = idef.GetTemplateScalebarPlaceholderStyle(),
                TOCMinTableWidth = idef.GetTOCPlaceholderMinTableWidth(),
                TOCIncludeHeaderRow = idef.GetTOCPlaceholderIncludeHeaderRow(),
                TOCIncludeTitle = idef.GetTOCPlaceholderIncludeTitle(),
                TOCIncludeDescription = idef.GetTOCPlaceholderIncludeDescription(),
                TOCUnderlineStyle = idef.GetTOCPlaceholderUnderlineStyle(),
                TOCBaseFontSize = idef.GetTOCPlaceholderBaseFontSizePaperUnits(),
                TOCDrawBorder = idef.GetTOCPlaceholderDrawBorder(),
                TOCCellPadding = idef.GetTOCPlaceholderCellPadding(),
                TOCChromePadding = idef.GetTOCPlaceholderChromePadding(),
                TOCForceUpperCase = idef.GetTOCPlaceholderForceUpperCase(),
                TOCSectionHeightMultiplier = idef.GetTOCPlaceholderSectionHeightMultiplier(),
                TOCSectionFontName = idef.GetTOCPlaceholderSectionFontName(),
                TOCSectionBold = idef.GetTOCPlaceholderSectionBold(),
                TOCDataHeightMultiplier = idef.GetTOCPlaceholderDataHeightMultiplier(),
                TOCDataFontName = idef.GetTOCPlaceholderDataFontName(),
                TOCShowScaleColumn = idef.GetTOCPlaceholderShowScaleColumn(),
                TOCShowRevisionColumn = idef.GetTOCPlaceholderShowRevisionColumn(),
                TOCHeaderHeightMultiplier = idef.GetTOCPlaceholderHeaderHeightMultiplier(),
                TOCHeaderFontName = idef.GetTOCPlaceholderHeaderFontName(),
                TOCHeaderBold = idef.GetTOCPlaceholderHeaderBold(),
                TOCTableTitleHeightMultiplier = idef.GetTOCPlaceholderTableTitleHeightMultiplier(),
                TOCTableTitleFontName = idef.GetTOCPlaceholderTableTitleFontName(),
                TOCTableTitleBold = idef.GetTOCPlaceholderTableTitleBold(),
                TOCTableDescriptionHeightMultiplier = idef.GetTOCPlaceholderTableDescriptionHeightMultiplier(),
                TOCTableDescriptionFontName = idef.GetTOCPlaceholderTableDescriptionFontName(),
                TOCTableDescriptionBold = idef.GetTOCPlaceholderTableDescriptionBold(),
                TOCFilter = idef.GetTOCPlaceholderFilter(),
                TOCShowSectionRowWhenFiltered = idef.GetTOCPlaceholderShowSectionRowWhenFiltered(),
            };
        }

        public void ApplyInstanceDefinitionChanges(
            InstanceDefinition idef,
            TemplateObjectCategory category,
            double width, double height, double scale, string paperSizeCode,
            uint scalebarIndex, ScalebarTargetUnits scalebarTargetUnits,
            double scalebarTargetPaperWidth, int scalebarTargetStops,
            double scalebarTextHeight, double scalebarBarHeight, ScalebarStyle scalebarStyle,
            double tocMinTableWidth, bool tocIncludeHeaderRow, bool tocIncludeTitle,
            bool tocIncludeDescription, RhinoTableUnderline tocUnderlineStyle,
            double tocBaseFontSize, bool tocDrawBorder, double tocCellPadding,
            double tocChromePadding, bool tocForceUpperCase,
            double tocSectionHeightMultiplier, string tocSectionFontName, bool tocSectionBold,
            double tocDataHeightMultiplier, string tocDataFontName, bool tocShowScaleColumn,
            bool tocShowRevisionColumn,
            double tocHeaderHeightMultiplier, string tocHeaderFontName, bool tocHeaderBold,
            double tocTableTitleHeightMultiplier, string tocTableTitleFontName,
            bool tocTableTitleBold,
            double tocTableDescriptionHeightMultiplier, string tocTableDescriptionFontName,
            bool tocTableDescriptionBold,
            string tocFilter, bool tocShowSectionRowWhenFiltered,
            Guid? defaultLabelInstanceDefinitionId, Guid? northArrowInstanceDefinitionId,
            string name, string description)
        {
            // A null definition is a silent no-op, so nothing below runs and nothing is modified.
            if (idef == null) return;

            // Writes every field whatever the category, so a Stamp block also receives the
            // scalebar and TOC values passed in. Category, paper size, scale, paper code and the
            // two linked ids use UserDictionary extensions, while the rest use extensions on idef.
            idef.UserDictionary.SetTemplateObjectCategory(category);
            idef.UserDictionary.SetPaperSize(width, height);
            idef.UserDictionary.SetScale(scale);
            idef.UserDictionary.SetPaperSizeCode(paperSizeCode);
            idef.SetScalebarPlaceholderIndex(scalebarIndex);
            idef.SetScalebarPlaceholderTargetUnits(scalebarTargetUnits);
            idef.SetScalebarPlaceholderTargetPaperWidth(scalebarTargetPaperWidth);
            idef.SetScalebarPlaceholderTargetStops(scalebarTargetStops);
            idef.SetTemplateScalebarPlaceholderTextHeight(scalebarTextHeight);
            idef.SetTemplateScalebarPlaceholderBarHeight(scalebarBarHeight);
            idef.SetTemplateScalebarPlaceholderStyle(scalebarStyle);
            idef.SetTOCPlaceholderMinTableWidth(tocMinTableWidth);
            idef.SetTOCPlaceholderIncludeHeaderRow(tocIncludeHeaderRow);
            idef.SetTOCPlaceholderIncludeTitle(tocIncludeTitle);
            idef.SetTOCPlaceholderIncludeDescription(tocIncludeDescription);
            idef.SetTOCPlaceholderUnderlineStyle(tocUnderlineStyle);
            idef.SetTOCPlaceholderBaseFontSizePaperUnits(tocBaseFontSize);
            idef.SetTOCPlaceholderDrawBorder(tocDrawBorder);
            idef.SetTOCPlaceholderCellPadding(tocCellPadding);
            idef.SetTOCPlaceholderChromePadding(tocChromePadding);
            idef.SetTOCPlaceholderForceUpperCase(tocForceUpperCase);
            idef.SetTOCPlaceholderSectionHeightMultiplier(tocSectionHeightMultiplier);
            idef.SetTOCPlaceholderSectionFontName(tocSectionFontName);
            idef.SetTOCPlaceholderSectionBold(tocSectionBold);
            idef.SetTOCPlaceholderDataHeightMultiplier(tocDataHeightMultiplier);
            idef.SetTOCPlaceholderDataFontName(tocDataFontName);
            idef.SetTOCPlaceholderShowScaleColumn(tocShowScaleColumn);
            idef.SetTOCPlaceholderShowRevisionColumn(tocShowRevisionColumn);
            idef.SetTOCPlaceholderHeaderHeightMultiplier(tocHeaderHeightMultiplier);
            idef.SetTOCPlaceholderHeaderFontName(tocHeaderFontName);
            idef.SetTOCPlaceholderHeaderBold(tocHeaderBold);
            idef.SetTOCPlaceholderTableTitleHeightMultiplier(tocTableTitleHeightMultiplier);
            idef.SetTOCPlaceholderTableTitleFontName(tocTableTitleFontName);
            idef.SetTOCPlaceholderTableTitleBold(tocTableTitleBold);
            idef.SetTOCPlaceholderTableDescriptionHeightMultiplier(tocTableDescriptionHeightMultiplier);
            idef.SetTOCPlaceholderTableDescriptionFontName(tocTableDescriptionFontName);
            idef.SetTOCPlaceholderTableDescriptionBold(tocTableDescriptionBold);
            idef.SetTOCPlaceholderFilter(tocFilter);
            idef.SetTOCPlaceholderShowSectionRowWhenFiltered(tocShowSectionRowWhenFiltered);
            // A null id is stored as Guid.Empty, the value GetBlockValidationMessage reads as not
            // assigned.
            idef.UserDictionary.SetDefaultLabelInstanceDefinitionId(defaultLabelInstanceDefinitionId ?? Guid.Empty);
            idef.UserDictionary.SetNorthArrowInstanceDefinitionId(northArrowInstanceDefinitionId ?? Guid.Empty);

            // Runs after all the dictionary writes, so the new name and description are committed
            // in the same call that follows them; quiet: false lets Rhino show its messages for
            // this change.
            _doc.InstanceDefinitions.Modify(idef, name, description, quiet: false);
        }

        /// <summary>
        /// Writes the plugin-owned template settings to the document settings dictionary.
        /// </summary>
        public void SaveTemplateSettings(
            string notes, int revisionRowCount,
            bool layoutCustom1Show, string layoutCustom1Label,
            bool layoutCustom2Show, string layoutCustom2Label,
            bool layoutCustom3Show, string layoutCustom3Label,
            bool projectCustom1Show, string projectCustom1Label,
            bool projectCustom2Show, string projectCustom2Label,
            bool projectCustom3Show, string projectCustom3Label,
            Guid? tocDimensionStyleId, Guid? defaultStampInstanceDefinitionId,
            string defaultRevisionCode, string initialLayoutName,
            Guid? titleBlockLayerId, Guid? keyplanOutlineLayerId,
            Guid? keyplanMatchlineLayerId, Guid? keyplanLabelLayerId,
            Guid? detailLayerId, Guid? tocTextLayerId,
            Guid? tocBorderLayerId, Guid? tocUnderlineLayerId,
            Guid? defaultTitleBlockInstanceDefinitionId, Guid? defaultLabelInstanceDefinitionId,
            IEnumerable<KVP> documentationPhases, IEnumerable<KVP> drawingCategories,
            IEnumerable<StringWrapper> drawingRegisterComments, IEnumerable<StringWrapper> detailTypes)
        {
            // Gets the dictionary once, so every setter below writes to the same instance.
            var dict = DocumentSettings;
            // Notes go onto the document itself; every other value goes into the plug-in
            // dictionary.
            _doc.Notes = notes;
            // Writes the running plug-in's version on each save, replacing any earlier value.
            dict.SetTemplateCreatedByPluginVersion(ValreLixPlugIn.Instance.Version);
            dict.SetTemplateNumberOfRevisionRowsToTranspose(revisionRowCount);
            dict.SetTemplateLayoutCustom1Show(layoutCustom1Show);
            dict.SetTemplateLayoutCustom1Label(layoutCustom1Label);
            dict.SetTemplateLayoutCustom2Show(layoutCustom2Show);
            dict.SetTemplateLayoutCustom2Label(layoutCustom2Label);
            dict.SetTemplateLayoutCustom3Show(layoutCustom3Show);
            dict.SetTemplateLayoutCustom3Label(layoutCustom3Label);
            dict.SetTemplateProjectCustom1Show(projectCustom1Show);
            dict.SetTemplateProjectCustom1Label(projectCustom1Label);
            dict.SetTemplateProjectCustom2Show(projectCustom2Show);
            dict.SetTemplateProjectCustom2Label(projectCustom2Label);
            dict.SetTemplateProjectCustom3Show(projectCustom3Show);
            dict.SetTemplateProjectCustom3Label(projectCustom3Label);
            // A null picker selection is stored as Guid.Empty here and for every id below.
            dict.SetReportAnnotationStyleId(tocDimensionStyleId ?? Guid.Empty);
            dict.SetDefaultStampInstanceDefinitionId(defaultStampInstanceDefinitionId ?? Guid.Empty);
            dict.SetDefaultRevisionCode(defaultRevisionCode);
            dict.SetInitialLayoutName(initialLayoutName);
            dict.SetTitleblockLayerId(titleBlockLayerId ?? Guid.Empty);
            dict.SetKeyplanOutlineLayerId(keyplanOutlineLayerId ?? Guid.Empty);
            dict.SetKeyplanMatchlineLayerId(keyplanMatchlineLayerId ?? Guid.Empty);
            dict.SetKeyplanLabelLayerId(keyplanLabelLayerId ?? Guid.Empty);
            dict.SetDetailLayerId(detailLayerId ?? Guid.Empty);
            dict.SetTOCTextLayerId(tocTextLayerId ?? Guid.Empty);
            dict.SetTOCBorderLayerId(tocBorderLayerId ?? Guid.Empty);
            dict.SetTOCUnderlineLayerId(tocUnderlineLayerId ?? Guid.Empty);
            dict.SetDefaultTitleBlockInstanceDefinitionId(defaultTitleBlockInstanceDefinitionId ?? Guid.Empty);
            dict.SetDefaultLabelInstanceDefinitionId(defaultLabelInstanceDefinitionId ?? Guid.Empty);
            // The four collections are handed over as given; this method does not filter them or
            // check them for duplicates.
            dict.SetDocumentationPhases(documentationPhases);
            dict.SetDrawingCategories(drawingCategories);
            dict.SetDrawingRegisterComments(drawingRegisterComments);
            dict.SetDetailTypes(detailTypes);
        }

        public bool IsValidValreLixTemplate(out string validationMessage)
        {
            // The check itself lives in the dictionary extension, which gets _doc alongside the
            // settings and reports its message through the out parameter.
            return DocumentSettings.IsValidValreLixTemplate(_doc, out validationMessage);
        }
    }
}
