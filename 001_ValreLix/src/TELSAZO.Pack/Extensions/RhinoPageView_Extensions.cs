/*
 * Extension methods on Rhino layouts (page views) that keep per-layout settings in a
 * document-settings dictionary keyed by the layout's main viewport id. They also derive scale
 * values and labels from the sheet's detail views, build export file names and manage the
 * generated title-block instance definition. Most getters go through GetPageViewUserData, which
 * returns the layout's sub-dictionary. Setters edit that sub-dictionary and hand it to
 * SetPageViewUserData, which replaces the entry and writes the whole store back to document
 * settings. The scale helpers feed GenerateLayoutScaleString. The title-block lookup creates a
 * definition when none is associated and records its id in the layout data, so later calls find it
 * instead of creating another.
 */
using System.Runtime.ExceptionServices;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Scalebar;
using Rhino.FileIO;
using TELSAZO.Core.Domain.Enums;
using System.Text.RegularExpressions;
using Rhino.UI;
using System.Linq;
using Eto.Drawing;
using System.IO;
using System;
using System.Collections.Generic;

namespace TELSAZO.Pack.Extensions
{
    #region class RhinoPageView_Extensions

    /// <summary>
    /// Static extension class with no state of its own; every persistent value read or written here
    /// lives in the plug-in's document settings or in instance definitions of the document.
    /// </summary>
    internal static class RhinoPageView_Extensions
    {
        #region Document display user data access methods

        /// <summary>Returns the RhinoPageView's user data <see cref="ArchivableDictionary"/>.</summary>
        internal static ArchivableDictionary GetPageViewUserData(this RhinoPageView view)
        {
            // The whole page-view store is fetched from document settings on every call. The
            // layout's entry is keyed by its main viewport id as a string, so the entry follows
            // the viewport rather than the page name, and renaming a layout keeps its data.
            ArchivableDictionary page_view_dictionary = ValreLixPlugIn.Instance.DocumentSettings.GetPageViewUserData();

            if (view is not null && view.MainViewport is not null)
            {
                // When the store has no entry for this id, the supplied empty dictionary is
                // returned. Changes made to the result are saved only by passing it to
                // SetPageViewUserData, which is what each setter in this class does.
                return page_view_dictionary.GetDictionary(
                    view.MainViewport.Id.ToString(),
                    new ArchivableDictionary());
            }

            // A null view or viewport yields an empty dictionary that belongs to no store entry,
            // so callers get a non-null object rather than null.
            return new ArchivableDictionary();
        }

        /// <summary>Sets the RhinoPageView's user data <see cref="ArchivableDictionary"/>.</summary>
        internal static void SetPageViewUserData(this RhinoPageView view, ArchivableDictionary value)
        {
            // Read-modify-write of the whole store: the layout's entry is replaced and the store
            // is written back, so other layouts' entries stay as they were read here.
            ArchivableDictionary page_view_dictionary =
                ValreLixPlugIn.Instance.DocumentSettings.GetPageViewUserData();

            // Unlike the getter, there is no null guard; the view and its main viewport are
            // dereferenced directly to build the key.
            page_view_dictionary.Set(view.MainViewport.Id.ToString(), value);
            ValreLixPlugIn.Instance.DocumentSettings.SetPageViewUserData(page_view_dictionary);
        }

        #endregion

        #region Page detail scale conditions

        /// <summary>Retrieves a sorted array of page/layout detail ratio scales, largest to smallest.</summary>
        public static double[] GetLayoutRatioScales(this RhinoPageView rpv, uint ratio)
        {
            DetailViewObject[] details = rpv.GetDetailViews();
            // Model-to-paper values are ratio divided by each counted detail's page-to-model
            // ratio. The SortedSet removes duplicates, so two details at the same scale contribute
            // one value.
            SortedSet<double> ratio_scales = new SortedSet<double>();

            // A null detail array passes through as null, which is distinct from the empty array
            // returned for a sheet with no details.
            if (details == null)
                return null;

            if (details.Length == 0)
                return new double[0];

            // Catch single detail on sheet.
            if (details.Length == 1)
            {
                // With exactly one detail, an unknown (null) ignore-scale flag excludes it. In the
                // multi-detail loop below, a null flag still lets the detail count.
                DetailViewObject detail = details[0];
                bool? ignore_scale = detail.GetIgnoreScale();

                if (!ignore_scale.HasValue)
                    return new double[0];

                if (ignore_scale.Value)
                    return new double[0];

                // This branch reads the projection from the detail's Viewport, whereas the loop
                // reads it from DetailGeometry. Example: ratio 1 and a page-to-model ratio of 0.01
                // gives { 100 }.
                if (detail.Viewport.IsParallelProjection)
                    return new[] { ratio / detail.DetailGeometry.PageToModelRatio };

                return new double[0];
            }

            int parallel_count = 0;
            int perspective_count = 0;

            foreach (DetailViewObject detail in details)
            {
                bool? ignore_scale = detail.GetIgnoreScale();

                // Only an explicit true flag skips a detail; a null flag is treated like false.
                if (ignore_scale != null && (bool)ignore_scale)
                    continue;

                // Perspective details contribute no value, so a sheet of only perspective details
                // returns an empty array.
                if (detail.DetailGeometry.IsParallelProjection)
                {
                    ratio_scales.Add(ratio / detail.DetailGeometry.PageToModelRatio);
                    parallel_count += 1;
                    continue;
                }

                perspective_count += 1;
            }

            // The SortedSet enumerates ascending, and reversing the copy gives largest first.
            // Example: page-to-model ratios 0.01 and 0.02 with ratio 1 give 100 and 50, copied as
            // {50, 100} and returned as {100, 50}.
            double[] arr = new double[ratio_scales.Count];
            ratio_scales.CopyTo(arr);
            Array.Reverse(arr);

            return arr;
        }

        /// <summary>Retrieves a sorted array of page/layout detail scales, largest to smallest.</summary>
        public static double[] GetLayoutDetailScales(this RhinoPageView rpv)
        {
            // Same detail filtering as GetLayoutRatioScales, but it collects the raw page-to-model
            // ratios instead of dividing a ratio by them.
            DetailViewObject[] details = rpv.GetDetailViews();
            SortedSet<double> detail_scales = new SortedSet<double>();

            if (details == null)
                return null;

            if (details.Length == 0)
                return new double[0];

            // Catch single detail on sheet.
            if (details.Length == 1)
            {
                DetailViewObject detail = details[0];
                bool? ignore_scale = detail.GetIgnoreScale();

                if (!ignore_scale.HasValue)
                    return new double[0];

                if (ignore_scale.Value)
                    return new double[0];

                // Example: a single parallel detail with page-to-model ratio 0.02 returns { 0.02
                // }.
                if (detail.Viewport.IsParallelProjection)
                    return new[] { detail.DetailGeometry.PageToModelRatio };

                return new double[0];
            }

            int parallel_count = 0;
            int perspective_count = 0;

            foreach (DetailViewObject detail in details)
            {
                bool? ignore_scale = detail.GetIgnoreScale();

                if (ignore_scale != null && (bool)ignore_scale)
                    continue;

                if (detail.DetailGeometry.IsParallelProjection)
                {
                    detail_scales.Add(detail.DetailGeometry.PageToModelRatio);
                    parallel_count += 1;
                    continue;
                }

                perspective_count += 1;
            }

            // Largest page-to-model ratio first, e.g. {0.01, 0.02} is returned as {0.02, 0.01}.
            // For the same sheet, this is the reverse order of the values from
            // GetLayoutRatioScales.
            double[] arr = new double[detail_scales.Count];
            detail_scales.CopyTo(arr);
            Array.Reverse(arr);

            return arr;
        }

        /// <summary>Computes a <see cref="DetailProjectionComposition"/> value from the given layout.</summary>
        public static DetailProjectionComposition GetRhinoPageViewProjectionComposition(this RhinoPageView rpv)
        {
            // Unlike the two scale helpers, ignore-scale flags are not consulted here; every
            // detail counts toward the composition.
            DetailViewObject[] details = rpv.GetDetailViews();

            if (details.Length == 0)
                return DetailProjectionComposition.NoDetailsOnSheet;

            int parallel_count = 0;
            int perspective_count = 0;

            // Each detail is classified by DetailGeometry.IsParallelProjection; anything not
            // parallel is counted as perspective.
            foreach (DetailViewObject detail in details)
            {
                if (detail.DetailGeometry.IsParallelProjection)
                {
                    parallel_count += 1;
                    continue;
                }

                perspective_count += 1;
            }

            // The empty sheet has already returned, so at least one counter is above zero. When
            // both are above zero, neither test matches and the fall-through gives the mixed
            // value.
            if (parallel_count > 0 && perspective_count == 0)
                return DetailProjectionComposition.AllParallelProjection;

            if (parallel_count == 0 && perspective_count > 0)
                return DetailProjectionComposition.AllPerspectiveProjection;

            return DetailProjectionComposition.MixedParallelAndPerspectiveProjection;
        }

        #endregion

        #region Utility

        /// <summary>Unique within project name uniqueness test method.</summary>
        public static bool SafePageNameIsUnique(this RhinoPageView rpv, string name)
        {
            // The candidate is compared as given against every other layout's page name after
            // ToSafeFileName, so it matches only the sanitized form of those names.
            RhinoPageView[] page_views = rpv.Document.Views.GetPageViews();

            foreach (RhinoPageView page_view in page_views)
            {
                // Skipping the view itself keeps its own current name from counting as a
                // collision.
                if (rpv == page_view) continue;
                if (name == page_view.PageName.ToSafeFileName()) return false;
            }

            return true;
        }

        /// <summary>Generates a page scale string for a given layout based on computed conditions.</summary>
        public static string GenerateLayoutScaleString(this RhinoPageView rpv)
        {
            // Passing 1 as the ratio makes each value 1 divided by a detail's page-to-model ratio,
            // e.g. 0.01 gives 100.
            double[] doc_ratio_scales = rpv.GetLayoutRatioScales(1);
            DetailProjectionComposition conditions = rpv.GetRhinoPageViewProjectionComposition();

            // The composition counts every detail, while the scale array leaves out details
            // flagged to ignore scale. Both are needed to choose the label.
            switch (conditions)
            {
                case DetailProjectionComposition.NoDetailsOnSheet:
                // No details, or only perspective details, give the not-to-scale label.
                case DetailProjectionComposition.AllPerspectiveProjection:

                    return SettingDefaults.NTS;

                case DetailProjectionComposition.AllParallelProjection:
                case DetailProjectionComposition.MixedParallelAndPerspectiveProjection:

                    // Parallel details that all ignore scale leave the array empty, so the label
                    // also falls back to not-to-scale.
                    if (doc_ratio_scales.Length == 0)
                        return SettingDefaults.NTS;

                    // Exactly one distinct scale gives a full label. Several details at the same
                    // scale collapse into one set entry, so they also reach this branch.
                    if (doc_ratio_scales.Length == 1)
                    {
                        // Converts the model-to-paper value back to a paper-to-model ratio for the
                        // label, together with the model and page unit systems and the paper name
                        // cut before its last '('.
                        double ratio =
                            ScalebarHelpers.ComputePaperToModelRatioFromModelToPaperScale(doc_ratio_scales[0]);

                        return ScalebarHelpers.BuildScaleLabel(
                            rpv.Document.ModelUnitSystem,
                            rpv.Document.PageUnitSystem, ratio, rpv.GetPaperNameSimple());
                    }

                    // Two or more distinct scales give the 'as shown' label instead of one number.
                    return Strings.AsShown;

                default:

                    // Reached only for composition values not listed in the cases above.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Provides a composed constructed file name based on known layout meta-data.
        /// Outputs will be shaved of reserved characters, filtered and have hyphens appropriately inserted.
        /// <para>File names are always treated to the rules of the 'ToSafeFileName' method so the underlying
        /// file system should never be compromised. All project and drawing name fields are subject
        /// to be stripped of unsafe characters and legal whitespace.</para>
        /// </summary>
        /// <param name="rpv"></param>
        /// <param name="tag"></param>
        /// <param name="timestamp"></param>
        /// <param name="text_case_override"></param>
        /// <param name="composure"></param>
        /// <param name="separator"></param>
        /// <returns>String output based on project name, region tag, layout name, computed scale and paper size.</returns>
        internal static string GetFileNameWithoutExtension(this RhinoPageView rpv, string tag, DateTime? timestamp,
            TextCaseOverride text_case_override, ExportFileNameComposure composure, char separator)
        {
            // For each free-text field, characters matching the settings pattern are removed and
            // the result then goes through ToSafeFileName. Null inputs are coalesced to empty
            // first.
            Regex rgx = new Regex(SettingDefaults.REGEX_SAFE_FILE_CHARACTER_PATTERN);
            ArchivableDictionary dict = ValreLixPlugIn.Instance.DocumentSettings;

            string str_prj = rgx.Replace(dict.GetProjectIdentifier() ?? string.Empty, string.Empty).ToSafeFileName();
            string str_rgn = rgx.Replace(tag ?? string.Empty, string.Empty).ToSafeFileName();
            // The phase code skips the pattern step and the null fallback the other fields use; it
            // goes through ToSafeFileName only.
            string str_phs = dict.GetProjectPhaseCode().ToSafeFileName();
            string str_drw = rgx.Replace(rpv.GetDrawingIdentifier() ?? string.Empty, string.Empty).ToSafeFileName();
            string str_nme = rgx.Replace(rpv.GetDrawingTitle() ?? string.Empty, string.Empty).ToSafeFileName();
            // The revision comes from GetInferredLayoutRevision: the override, else the first
            // registry row, else the draft label.
            string str_rev = rgx.Replace(rpv.GetInferredLayoutRevision() ?? string.Empty, string.Empty).ToSafeFileName();
            // A null timestamp gives an empty date part, which the blank filter below drops.
            string str_dte = timestamp?.ToString(SettingDefaults.FILE_DATE_FORMAT) ?? "";
            string str_fin = string.Empty;

            string sep = separator.ToString();

            // The composure chooses which parts appear and in what order. Blank and
            // whitespace-only parts are removed before joining, so no doubled or trailing
            // separators appear. Example: project P1, empty tag, phase CD, id A101, title PLAN,
            // revision 01, no timestamp and separator '-' give P1-CD-A101-PLAN-01 for Versioned,
            // if sanitizing leaves those values unchanged.
            switch (composure)
            {
                case ExportFileNameComposure.Versioned:
                {
                    List<string> vals = new List<string> { str_prj, str_rgn, str_phs, str_drw, str_nme, str_rev, str_dte }
                        .Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

                    str_fin = string.Join(sep, vals) ?? string.Empty;
                }
                    break;

                // Same parts as Versioned but without the revision.
                case ExportFileNameComposure.NoVersion:
                {
                    List<string> vals = new List<string> { str_prj, str_rgn, str_phs, str_drw, str_nme, str_dte }
                        .Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

                    str_fin = string.Join(sep, vals) ?? string.Empty;
                }
                    break;

                // Drawing id and date only; with a null timestamp this is just the drawing id.
                case ExportFileNameComposure.Simple:
                {
                    List<string> vals = new List<string> { str_drw, str_dte }
                        .Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

                    str_fin = string.Join(sep, vals) ?? string.Empty;
                }
                    break;

                // Drawing id, inferred revision and date, e.g. A101-01 without a timestamp.
                case ExportFileNameComposure.SimpleVersioned:
                {
                    List<string> vals = new List<string> { str_drw, str_rev, str_dte }
                        .Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

                    str_fin = string.Join(sep, vals) ?? string.Empty;
                }
                    break;
            }

            // A composure value with no case leaves the name empty. Case conversion runs after
            // joining and uses the current culture.
            switch (text_case_override)
            {
                case TextCaseOverride.Upper: return str_fin.ToUpper();
                case TextCaseOverride.Lower: return str_fin.ToLower();
                default: return str_fin;
            }
        }

        /// <summary>
        /// Returns the paper name up to its first '(' with trailing spaces trimmed, or the whole
        /// name when there is none; e.g. 'A3 (297 x 420)' gives 'A3'. A null view or paper name
        /// gives an empty string.
        /// </summary>
        internal static string GetPaperNameCode(this RhinoPageView rpv)
        {
            if (rpv is null)
                return string.Empty;

            if (rpv.PaperName == null)
                return string.Empty;

            return !rpv.PaperName.Contains("(") ? rpv.PaperName : rpv.PaperName.Substring(0, rpv.PaperName.IndexOf('(')).TrimEnd();
        }

        /// <summary>Fetches computed drawing ID for rpv.</summary>
        internal static string? GetDrawingIdentifier(this RhinoPageView rpv)
        {
            // A null view gives an empty string, not null.
            if (rpv is null)
                return string.Empty;

            // Fallback on layout name only.
            var page_view_dictionary = rpv.GetPageViewUserData();

            // Guard for a null page-view dictionary, falling back to the layout name.
            if (page_view_dictionary is null)
                return rpv.PageName;

            // Simple mode and any unlisted mode use the layout's page name. AEC mode builds the id
            // from the fields stored in the layout's dictionary.
            DrawingIdentificationMode mode = ValreLixPlugIn.Instance.DocumentSettings.GetDrawingIdentificationMode();

            switch (mode)
            {
                case DrawingIdentificationMode.Simple:
                    return rpv.PageName;
                case DrawingIdentificationMode.AECStandard:
                    return page_view_dictionary.GetAECIdentity();
                default:
                    return rpv.PageName;
            }
        }

        /// <summary>Returns any instance objects that are using foreign title blocks.</summary>
        internal static InstanceObject[] FindAllForeignTitleBlockObjectInstances(this RhinoPageView rpv)
        {
            List<InstanceObject> result = new List<InstanceObject>();

            ObjectTable object_table = rpv.Document.Objects;

            // Enumerates non-deleted, non-reference block instances that belong to this layout's
            // main viewport.
            ObjectEnumeratorSettings oes = new ObjectEnumeratorSettings();
            oes.ReferenceObjects = false;
            oes.ObjectTypeFilter = Rhino.DocObjects.ObjectType.InstanceReference;
            oes.ViewportFilter = rpv.MainViewport;
            oes.DeletedObjects = false;

            foreach (InstanceObject io in object_table.FindByFilter(oes))
            {
                // Only instances the plug-in recognizes as its title blocks are examined further.
                if (!io.IsValreLixTitleBlock()) continue;

                Guid guid = io.InstanceDefinition.GetAssociatedRhinoPageViewId();

                // Returned only when the definition is tied to a different layout. Definitions
                // with no associated layout (empty id) and this layout's own definition are left
                // out.
                if (guid != Guid.Empty && guid != rpv.MainViewport.Id)
                    result.Add(io);
            }

            return result.ToArray();
        }

        /// <summary>Returns any instance objects that are using labels (title block labels).</summary>
        internal static InstanceObject[] FindAllForeignLabelObjectInstances(this RhinoPageView rpv)
        {
            // Same enumeration as the title-block search, but every plug-in label on this layout
            // is returned, with no check of which layout its definition belongs to.
            List<InstanceObject> result = new List<InstanceObject>();

            ObjectTable object_table = rpv.Document.Objects;

            ObjectEnumeratorSettings oes = new ObjectEnumeratorSettings();
            oes.ReferenceObjects = false;
            oes.ObjectTypeFilter = Rhino.DocObjects.ObjectType.InstanceReference;
            oes.ViewportFilter = rpv.MainViewport;
            oes.DeletedObjects = false;

            foreach (InstanceObject io in object_table.FindByFilter(oes))
            {
                if (!io.IsValreLixLabel()) continue;
                result.Add(io);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets or creates the layout's title-block definition, renames it when the expected name
        /// has changed, then rebuilds its geometry from the template cache and refreshes its text.
        /// </summary>
        internal static void UpdateTitleBlockInstanceDefinition(this RhinoPageView rpv)
        {
            var dst_doc = rpv.Document;
            var src_doc = ValreLixPlugIn.Instance.TemplateFileCache;

            InstanceDefinition tbid = rpv.GetTitleBlockInstanceDefinition();
            Guid archive_id = rpv.GetTitleblockArchiveInstanceDefinition().Id;
            // The expected name embeds the page name, so renaming the layout makes it differ from
            // the definition's current name.
            string tbid_name = rpv.GetTitleBlockInstanceDefinitionName();

            if (tbid_name != tbid.Name)
            {
                // GenerateUniqueName keeps the new name from colliding with another definition in
                // the document.
                tbid_name = rpv.Document.InstanceDefinitions.GenerateUniqueName(tbid_name);

                rpv.Document.InstanceDefinitions.Modify(
                    tbid,
                    tbid_name,
                    Strings.GeneratedObjectWarning,
                    true);
            }

            // Geometry replacement runs first, so TransposeObjectStrings works on the definition
            // as rebuilt from the archive.
            tbid.ReplaceGeometryFromArchive(dst_doc, src_doc, archive_id, rpv);
            tbid.TransposeObjectStrings(rpv);
        }

        /// <summary>Returns a reference to the title block instance definition for a <see cref="Rhino.Display.RhinoPageView"/> object.</summary>
        internal static InstanceDefinition GetTitleBlockInstanceDefinition(this RhinoPageView rpv)
        {
            // When no template cache is loaded, the result is null before any lookup or creation
            // takes place.
            File3dm cache = ValreLixPlugIn.Instance.TemplateFileCache;

            if (cache is null)
                return null;

            return rpv.GetTitleBlockInstanceDefinition(ref cache);
        }

        /// <summary>Returns a reference to the title block instance definition for a <see cref="Rhino.Display.RhinoPageView"/> object.</summary>
        internal static InstanceDefinition GetTitleBlockInstanceDefinition(this RhinoPageView rpv, ref File3dm template_cache)
        {
            if (rpv.Document is null) return null;

            RhinoDoc doc = rpv.Document;
            // The associated definition id stored in the layout's data is tried first; if FindId
            // finds nothing, the code falls through to creating a new definition.
            ArchivableDictionary page_view_dict = rpv.GetPageViewUserData();
            Guid assoc_idef_id = page_view_dict.GetAssociatedInstanceDefinitionId();
            InstanceDefinition instance_def = null;

            if (assoc_idef_id != Guid.Empty)
                instance_def = doc.InstanceDefinitions.FindId(assoc_idef_id);

            if (instance_def != null)
                return instance_def;

            string tbid_name = rpv.GetTitleBlockInstanceDefinitionName();

            // An existing definition with the expected name but not associated with this layout is
            // kept, and an unused variant of the name is taken instead.
            if (doc.InstanceDefinitions.Find(tbid_name) != null)
                tbid_name = doc.InstanceDefinitions.GetUnusedInstanceDefinitionName(tbid_name);

            // The new definition is seeded with a circle of radius 2 at the world origin.
            // UpdateTitleBlockInstanceDefinition replaces this geometry through
            // ReplaceGeometryFromArchive.
            int idef_index = doc.InstanceDefinitions.Add(
                tbid_name,
                Strings.GeneratedObjectWarning,
                Plane.WorldXY.Origin,
                new List<GeometryBase> { new Circle(new Point3d(0, 0, 0), 2.0d).ToNurbsCurve() });

            instance_def = doc.InstanceDefinitions[idef_index];
            // Tags the definition with this layout's viewport id, which
            // FindAllForeignTitleBlockObjectInstances compares against, and with the title-block
            // category.
            instance_def.SetAssociatedRhinoPageViewId(rpv.MainViewport.Id);
            instance_def.SetTemplateObjectCategory(TemplateObjectCategory.TitleBlock);
            // The definition's user dictionary entries are copied into the layout data and the new
            // id is recorded. Saving both means the next call finds this definition by id instead
            // of creating another.
            page_view_dict.AddContentsFrom(instance_def.UserDictionary);
            page_view_dict.SetAssociatedInstanceDefinitionId(instance_def.Id);

            rpv.SetPageViewUserData(page_view_dict);

            return instance_def;
        }

        /// <summary>Forces updates to the content of the associated instance definition.</summary>
        internal static void UpdateInstanceObjectStrings(this RhinoPageView rpv)
        {
            // Getting the definition may create it and save its id in the layout data as a side
            // effect.
            var instance_definition = rpv.GetTitleBlockInstanceDefinition();
            var metadata = rpv.GetPageViewUserData();

            instance_definition.UpdateInstanceObjectStrings(metadata);
        }

        /// <summary>Generates a title block instance definition taking into account potential name collisions.</summary>
        internal static string GetTitleBlockInstanceDefinitionName(this RhinoPageView rpv)
        {
            // Built from the generated marker, the title-block category and the page name, then
            // prefixed. The name is not made unique here; the callers above handle collisions.
            return $"{Strings.Generated}_{TemplateObjectCategory.TitleBlock}_{rpv.PageName}".ApplyDefaultPrefix();
        }

        /// <summary>Compares page view properties against an incoming array of <see cref="Rhino.Display.RhinoPageView"/> objects.</summary>
        internal static Dictionary<RhinoPageViewObjectFields, bool> CompareTitleblockProperties(
            this RhinoPageView rpv, RhinoPageView[] rpvs)
        {
            // Each field starts true and is set to false as soon as any view in the array differs
            // from this layout. A field already false is not compared again, and an empty array
            // returns all true.
            ArchivableDictionary dict_a = rpv.GetPageViewUserData();

            Dictionary<RhinoPageViewObjectFields, bool> properties = new Dictionary<RhinoPageViewObjectFields, bool>
            {
                { RhinoPageViewObjectFields.PageName, true },
                { RhinoPageViewObjectFields.DrawingTitle, true },
                { RhinoPageViewObjectFields.Print, true },
                { RhinoPageViewObjectFields.AssociatedInstanceDefinitionId, true },
                { RhinoPageViewObjectFields.Tag, true },
                { RhinoPageViewObjectFields.NorthAngle, true },
                { RhinoPageViewObjectFields.ShowNorth, true },
                { RhinoPageViewObjectFields.RevisionOverride, true },
                { RhinoPageViewObjectFields.AddressOverride, true },
                { RhinoPageViewObjectFields.StampArchiveInstanceDefinitionId, true },
                { RhinoPageViewObjectFields.TitleblockArchiveInstanceDefinitionId, true },
                { RhinoPageViewObjectFields.LabelArchiveInstanceDefinitionId, true },
                { RhinoPageViewObjectFields.DrawingRevisionRegistry, true },
                { RhinoPageViewObjectFields.AECSite, true },
                { RhinoPageViewObjectFields.AECLocation, true },
                { RhinoPageViewObjectFields.AECType, true },
                { RhinoPageViewObjectFields.AECDiscipline, true },
                { RhinoPageViewObjectFields.AECSeries, true },
                { RhinoPageViewObjectFields.AECLevel, true },
                { RhinoPageViewObjectFields.AECZone, true },
                { RhinoPageViewObjectFields.LayoutCustom1, true },
                { RhinoPageViewObjectFields.LayoutCustom2, true },
                { RhinoPageViewObjectFields.LayoutCustom3, true }
            };

            foreach (RhinoPageView view in rpvs)
            {
                // The other layout's dictionary is fetched once per pass for the AEC and custom
                // fields; dict_a was fetched once before the loop.
                ArchivableDictionary dict_b = view.GetPageViewUserData();

                if (properties[RhinoPageViewObjectFields.PageName])
                    properties[RhinoPageViewObjectFields.PageName] = rpv.PageName == view.PageName;

                if (properties[RhinoPageViewObjectFields.DrawingTitle])
                    properties[RhinoPageViewObjectFields.DrawingTitle] =
                        rpv.GetDrawingTitle() == view.GetDrawingTitle();

                if (properties[RhinoPageViewObjectFields.Print])
                    properties[RhinoPageViewObjectFields.Print] = rpv.GetPrint() == view.GetPrint();

                if (properties[RhinoPageViewObjectFields.StampArchiveInstanceDefinitionId])
                {
                    // Check Stamp header archive instance definition.
                    var sai_a = rpv.GetStampArchiveInstanceDefinition();
                    var sai_b = view.GetStampArchiveInstanceDefinition();

                    // Missing archive definitions compare as Guid.Empty, so two layouts that both
                    // lack one are counted as equal.
                    properties[RhinoPageViewObjectFields.StampArchiveInstanceDefinitionId] =
                        (sai_a is null ? Guid.Empty : sai_a.Id) == (sai_b is null ? Guid.Empty : sai_b.Id);
                }

                if (properties[RhinoPageViewObjectFields.AssociatedInstanceDefinitionId])
                {
                    properties[RhinoPageViewObjectFields.AssociatedInstanceDefinitionId] =
                        rpv.GetPageViewUserData().GetAssociatedInstanceDefinitionId() ==
                        view.GetPageViewUserData().GetAssociatedInstanceDefinitionId();
                }

                if (properties[RhinoPageViewObjectFields.Tag])
                    properties[RhinoPageViewObjectFields.Tag] = rpv.GetTag() == view.GetTag();

                // North angles are doubles compared with exact equality, so values that differ
                // only by rounding count as different.
                if (properties[RhinoPageViewObjectFields.NorthAngle])
                    properties[RhinoPageViewObjectFields.NorthAngle] =
                        rpv.GetNorthAngle() == view.GetNorthAngle();

                if (properties[RhinoPageViewObjectFields.ShowNorth])
                    properties[RhinoPageViewObjectFields.ShowNorth] = rpv.GetShowNorth() == view.GetShowNorth();

                if (properties[RhinoPageViewObjectFields.RevisionOverride])
                    properties[RhinoPageViewObjectFields.RevisionOverride] =
                        rpv.GetRevisionOverride() == view.GetRevisionOverride();

                if (properties[RhinoPageViewObjectFields.AddressOverride])
                    properties[RhinoPageViewObjectFields.AddressOverride] =
                        rpv.GetAddressOverride() == view.GetAddressOverride();

                if (properties[RhinoPageViewObjectFields.TitleblockArchiveInstanceDefinitionId])
                {
                    // Check titleblock archive instance definition.
                    var tai_a = rpv.GetTitleblockArchiveInstanceDefinition();
                    var tai_b = view.GetTitleblockArchiveInstanceDefinition();

                    properties[RhinoPageViewObjectFields.TitleblockArchiveInstanceDefinitionId] =
                        (tai_a is null ? Guid.Empty : tai_a.Id) == (tai_b is null ? Guid.Empty : tai_b.Id);
                }

                if (properties[RhinoPageViewObjectFields.LabelArchiveInstanceDefinitionId])
                {
                    // Check label archive instance definition.
                    var lai_a = rpv.GetLabelArchiveInstanceDefinition();
                    var lai_b = view.GetLabelArchiveInstanceDefinition();

                    properties[RhinoPageViewObjectFields.LabelArchiveInstanceDefinitionId] =
                        (lai_a is null ? Guid.Empty : lai_a.Id) == (lai_b is null ? Guid.Empty : lai_b.Id);
                }

                // Rows are compared in stored order using DrawingRevisionRow equality, so the same
                // rows in a different order compare unequal.
                if (properties[RhinoPageViewObjectFields.DrawingRevisionRegistry])
                {
                    // Check drawing revision registry.
                    properties[RhinoPageViewObjectFields.DrawingRevisionRegistry] =
                        rpv.GetDrawingRevisionRegistry().SequenceEqual<DrawingRevisionRow>(
                            view.GetDrawingRevisionRegistry());
                }

                // The AEC and custom fields compare values read straight from the two page-view
                // dictionaries.
                if (properties[RhinoPageViewObjectFields.AECSite])
                    properties[RhinoPageViewObjectFields.AECSite] =
                        dict_a.GetAECSite() == dict_b.GetAECSite();

                if (properties[RhinoPageViewObjectFields.AECLocation])
                    properties[RhinoPageViewObjectFields.AECLocation] =
                        dict_a.GetAECLocation() == dict_b.GetAECLocation();

                if (properties[RhinoPageViewObjectFields.AECType])
                    properties[RhinoPageViewObjectFields.AECType] =
                        dict_a.GetAECType() == dict_b.GetAECType();

                if (properties[RhinoPageViewObjectFields.AECDiscipline])
                    properties[RhinoPageViewObjectFields.AECDiscipline] =
                        dict_a.GetAECDiscipline() == dict_b.GetAECDiscipline();

                if (properties[RhinoPageViewObjectFields.AECSeries])
                    properties[RhinoPageViewObjectFields.AECSeries] =
                        dict_a.GetAECSeries() == dict_b.GetAECSeries();

                if (properties[RhinoPageViewObjectFields.AECLevel])
                    properties[RhinoPageViewObjectFields.AECLevel] =
                        dict_a.GetAECLevel() == dict_b.GetAECLevel();

                if (properties[RhinoPageViewObjectFields.AECZone])
                    properties[RhinoPageViewObjectFields.AECZone] =
                        dict_a.GetAECZone() == dict_b.GetAECZone();

                if (properties[RhinoPageViewObjectFields.LayoutCustom1])
                    properties[RhinoPageViewObjectFields.LayoutCustom1] =
                        dict_a.GetLayoutCustom1() == dict_b.GetLayoutCustom1();

                if (properties[RhinoPageViewObjectFields.LayoutCustom2])
                    properties[RhinoPageViewObjectFields.LayoutCustom2] =
                        dict_a.GetLayoutCustom2() == dict_b.GetLayoutCustom2();

                if (properties[RhinoPageViewObjectFields.LayoutCustom3])
                    properties[RhinoPageViewObjectFields.LayoutCustom3] =
                        dict_a.GetLayoutCustom3() == dict_b.GetLayoutCustom3();
            }

            return properties;
        }

        /// <summary>
        /// Generates a unique AEC styled drawing ID based on project meta-data.
        /// </summary>
        public static string GetAECIdentity(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetAECIdentity();
        }

        /// <summary>
        /// Returns the layout category code using 'FindDrawingCategory' and document default naming mode.
        /// </summary>
        public static string GetLayoutCategory(this RhinoPageView rpv)
        {
            // Looks the page name up in document settings, with the unknown-category label as the
            // fallback result.
            return ValreLixPlugIn.Instance.DocumentSettings.FindDrawingCategory(rpv.PageName, Strings.UnknownCategory);
        }

        /// <summary>
        /// Returns a title block's drawing title.
        /// </summary>
        public static string GetDrawingTitle(this RhinoPageView rpv)
        {
            // The drawing title is stored under the layout data's name entry and is separate from
            // the layout's page name.
            return rpv.GetPageViewUserData().GetName();
        }

        /// <summary>
        /// Returns if a view page view is set to print on export.
        /// </summary>
        public static bool GetPrint(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetPrint();
        }

        /// <summary>
        /// Sets a view page view's print flag.
        /// </summary>
        public static void SetPrint(this RhinoPageView rpv, bool value)
        {
            ArchivableDictionary dict = rpv.GetPageViewUserData();

            // Returns early when the flag already matches, so no write-back happens.
            if (rpv.GetPrint() == value)
                return;

            dict.SetPrint(value);
            rpv.SetPageViewUserData(dict);
        }

        /// <summary>
        /// Returns a title block's tag property configuration.
        /// </summary>
        public static string GetTag(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetTag();
        }

        /// <summary>
        /// Returns an instance definition reference for the stamp used by the RhinoPageView object.
        /// </summary>
        public static InstanceDefinitionGeometry GetStampArchiveInstanceDefinition(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetStampArchiveInstanceDefinition();
        }

        /// <summary>
        /// Returns an instance definition reference for the north arrow used by the RhinoPageView object.
        /// </summary>
        public static InstanceDefinitionGeometry GetNorthArrowArchiveInstanceDefinition(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetNorthArrowArchiveInstanceDefinition();
        }

        /// <summary>
        /// Returns an instance definition reference for the title block used by the RhinoPageView object.
        /// </summary>
        public static InstanceDefinitionGeometry GetTitleblockArchiveInstanceDefinition(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetTitleblockArchiveInstanceDefinition();
        }

        /// <summary>
        /// Returns an instance definition reference for the label used by the RhinoPageView object.
        /// </summary>
        public static InstanceDefinitionGeometry GetLabelArchiveInstanceDefinition(this RhinoPageView rpv)
        {
            // Label id comes from the title-block archive definition, else from the document
            // default. Null is returned only when the layout has no title-block archive.
            InstanceDefinitionGeometry tai = rpv.GetTitleblockArchiveInstanceDefinition();

            if (tai is null)
                return null;

            Guid label_id = tai.UserDictionary.GetLabelInstanceDefinitionId();

            if (label_id == Guid.Empty)
                label_id = ValreLixPlugIn.Instance.DocumentSettings.GetDefaultLabelInstanceDefinitionId();

            // An empty id, or one missing from the template cache, yields a new definition named
            // Undefined rather than null. Callers can therefore read .Id and get that object's id.
            if (label_id == Guid.Empty)
            {
                InstanceDefinitionGeometry lb =
                    new InstanceDefinitionGeometry();

                lb.Name = Strings.Undefined;
                return lb;
            }

            InstanceDefinitionGeometry l =
                ValreLixPlugIn.Instance.TemplateFileCache.AllInstanceDefinitions.FindId(label_id);

            if (l is not null)
                return l;

            {
                InstanceDefinitionGeometry lb =
                    new InstanceDefinitionGeometry();

                lb.Name = Strings.Undefined;
                return lb;
            }
        }

        /// <summary>
        /// Returns a title block's north angle.
        /// </summary>
        public static double GetNorthAngle(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetNorthAngle();
        }

        /// <summary>
        /// Returns if a view page view's north angle indicator is visible.
        /// </summary>
        public static bool GetShowNorth(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetShowNorth();
        }

        /// <summary>
        /// Sets a view page view's north angle visibility flag.
        /// </summary>
        public static void SetShowNorth(this RhinoPageView rpv, bool value)
        {
            ArchivableDictionary dict = rpv.GetPageViewUserData();

            // Returns early when unchanged, so the store is written back only on a real change.
            if (dict.GetShowNorth() == value)
                return;

            dict.SetShowNorth(value);
            rpv.SetPageViewUserData(dict);
        }

        /// <summary>
        /// Returns a title block's layout option custom1 field value.
        /// </summary>
        public static string GetLayoutCustom1(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetLayoutCustom1();
        }

        /// <summary>
        /// Sets a layout option's custom1 field value.
        /// </summary>
        public static void SetLayoutCustom1(this RhinoPageView rpv, string value)
        {
            // Unlike SetPrint and SetShowNorth, the custom field setters always write back, even
            // when the value is unchanged.
            ArchivableDictionary dict = rpv.GetPageViewUserData();
            dict.SetLayoutCustom1(value);
            rpv.SetPageViewUserData(dict);
        }

        /// <summary>
        /// Returns a title block's layout option custom2 field value.
        /// </summary>
        public static string GetLayoutCustom2(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetLayoutCustom2();
        }

        /// <summary>
        /// Sets a layout option's custom2 field value.
        /// </summary>
        public static void SetLayoutCustom2(this RhinoPageView rpv, string value)
        {
            ArchivableDictionary dict = rpv.GetPageViewUserData();
            dict.SetLayoutCustom2(value);
            rpv.SetPageViewUserData(dict);
        }

        /// <summary>
        /// Returns a title block's layout option custom3 field value.
        /// </summary>
        public static string GetLayoutCustom3(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetLayoutCustom3();
        }

        /// <summary>
        /// Sets a layout option's custom3 field value.
        /// </summary>
        public static void SetLayoutCustom3(this RhinoPageView rpv, string value)
        {
            ArchivableDictionary dict = rpv.GetPageViewUserData();
            dict.SetLayoutCustom3(value);
            rpv.SetPageViewUserData(dict);
        }

        /// <summary>
        /// Returns a title block's drawing revision override field.
        /// </summary>
        public static string GetRevisionOverride(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetRevisionOverride();
        }

        /// <summary>
        /// Returns a title block's drawing address field.
        /// </summary>
        public static string GetAddressOverride(this RhinoPageView rpv)
        {
            return rpv.GetPageViewUserData().GetAddressOverride();
        }

        /// <summary>
        /// Returns a title block's drawing revision registry.
        /// </summary>
        public static List<DrawingRevisionRow> GetDrawingRevisionRegistry(this RhinoPageView rpv)
        {
            // A new list is built on each call, so adding or removing rows in it does not change
            // what the dictionary returns.
            return new List<DrawingRevisionRow>(
                rpv.GetPageViewUserData().GetDrawingRevisionRegistry());
        }

        /// <summary>
        /// Returns the revision override, else the first registry revision, else the draft marker.
        /// </summary>
        public static string GetInferredLayoutRevision(this RhinoPageView rpv)
        {
            string override_rev = rpv.GetRevisionOverride();

            // A whitespace-only override counts as none. Example: override '  ' with registry rows
            // [B, A] gives B, and with no rows the draft label is returned.
            if (override_rev.Trim().Length == 0)
            {
                List<DrawingRevisionRow> rows = rpv.GetDrawingRevisionRegistry();

                if (rows.Count > 0)
                    return rows[0].Revision;

                return Strings.Draft;
            }

            return override_rev;
        }

        /// <summary>
        /// Cuts at the last '(' while GetPaperNameCode cuts at the first one; e.g. 'X (a) (b)'
        /// gives 'X (a)' here but 'X' there. A name with no '(' is returned whole.
        /// </summary>
        public static string GetPaperNameSimple(this RhinoPageView rpv)
        {
            if (rpv.PaperName == null)
                return string.Empty;

            if (rpv.PaperName.Contains("("))
                return rpv.PaperName.Substring(0, rpv.PaperName.LastIndexOf('(')).TrimEnd();

            return rpv.PaperName;
        }

        /// <summary>Returns the paper size of the given titleblock instance definition.</summary>
        public static (double width, double height) GetTitleblockPaperSize(this RhinoPageView rpv)
        {
            // Reads the paper size stored in the title-block archive definition's user dictionary.
            return rpv.GetTitleblockArchiveInstanceDefinition().UserDictionary.GetPaperSize();
        }

        /// <summary>
        /// For a layout flagged to print, t counts all layouts flagged to print and a counts those
        /// whose page number is at or before this one, including itself. Example: printable pages
        /// numbered 0, 2 and 5, queried from page 2, give '2 of 3'. Layouts not flagged to print
        /// get the empty-tally default.
        /// </summary>
        public static string GetTallyString(this RhinoPageView rpv)
        {
            int t = 0;
            int a = 0;

            if (rpv.GetPrint())
            {
                RhinoPageView[] page_views = rpv.Document.Views.GetPageViews();

                foreach (RhinoPageView page_view in page_views)
                {
                    if (page_view.GetPrint())
                    {
                        t += 1;

                        // Layouts with equal page numbers all count as at or before this one, so a
                        // depends on page numbers only, not on the order of enumeration.
                        if (page_view.PageNumber <= rpv.PageNumber)
                            a += 1;
                    }
                }

                return $"{a} {Strings.Of.ToLower()} {t}";
            }

            return SettingDefaults.TALLY_EMPTY;
        }

        #endregion
    }

    #endregion
}
