/*
 * Extension methods on RhinoDoc that read and write the plugin's per-document settings, find or
 * create layers from the cached template file, draw keyplan outlines and match lines for part-plan
 * details on layout pages, and check a drawing against a layer-naming standard.
 * GenerateDetailViewMatchLines is the main path. It collects part-plan details from every page
 * view and adds outline curves and overlap match lines on template layers. It marks each added
 * object as keyplan dynamic geometry and uses per-detail hide overrides to choose which details
 * show it. StandardsAudit walks all objects and layers and gathers warnings and violations into
 * one result object.
 */
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Utilities;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace TELSAZO.Pack.Extensions
{
    /// <summary>
    /// Several of these methods never touch the doc argument and go through ValreLixPlugIn.Instance
    /// instead, so their result depends on the plugin singleton's current DocumentSettings and
    /// template cache.
    /// </summary>
    static class RhinoDoc_Extensions
    {
        /// <summary>
        /// Hands the document to UnitConversionHelpers, which decides the measurement system.
        /// </summary>
        public static MeasurementSystem GetMeasurementSystem(this RhinoDoc doc)
        {
            return UnitConversionHelpers.GetMeasurementSystem(doc);
        }
        /// <summary>
        /// Copied from SettingDefaults when the class is initialized. GetDetailType results are
        /// compared to these with ==, an ordinal, case-sensitive string comparison, so a detail
        /// typed in a different case matches neither identifier.
        /// </summary>
        static string PART_PLAN_IDENTIFIER = SettingDefaults.PART_PLAN_IDENTIFIER;
        static string KEY_PLAN_IDENTIFIER = SettingDefaults.KEY_PLAN_IDENTIFIER;
        /// <summary>
        /// Reads and writes only the plugin's DocumentSettings. The doc parameter exists just to
        /// make these extension methods.
        /// </summary>
        public static string GetTemplateFilePath(this RhinoDoc doc)
        {
            return ValreLixPlugIn.Instance.DocumentSettings.GetTemplateFilePath();
        }
        public static void SetTemplatePath(this RhinoDoc doc, string value)
        {
            ValreLixPlugIn.Instance.DocumentSettings.SetTemplateFilePath(value);
        }
        /// <summary>
        /// The layer id comes from settings, and FindOrCreateArchiveLayer resolves it against the
        /// cached template file, so the returned layer is tied to that template.
        /// </summary>
        public static Layer GetTitleBlockLayer(this RhinoDoc doc)
        {
            var titleblock_layer_id = ValreLixPlugIn.Instance.DocumentSettings.GetTitleblockLayerId();
            return doc.Layers.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, titleblock_layer_id);
        }

        public static DirectoryInfo GetPackExportFolder(this RhinoDoc doc)
        {
            return ValreLixPlugIn.Instance.DocumentSettings.GetPackExportFolder();
        }
        /// <summary>
        /// Stores the folder as its full path string. A relative DirectoryInfo is saved in
        /// resolved, absolute form.
        /// </summary>
        public static void SetPackExportFolder(this RhinoDoc doc, DirectoryInfo value)
        {
            ValreLixPlugIn.Instance.DocumentSettings.SetPackExportFolder(value.FullName);
        }
        public static string GetProjectTag(this RhinoDoc doc)
        {
            // A missing key gives an empty string, and then every character outside A–Z, a–z and
            // 0–9 is removed. For example, "AB-12 x" comes back as "AB12x". SetProjectTag applies
            // the same filter when storing, so both ends agree.
            return Regex.Replace(doc.Strings.GetValue(SettingKeys.PROJECT_TAG_KEY) ?? String.Empty, "[^A-Za-z0-9]", String.Empty).Trim();
        }
        public static RhinoView GetModelTopView(this RhinoDoc doc)
        {
            // Returns the first standard view whose main viewport is named "Top", ignoring case.
            // Returns null if there is none, and GenerateDetailViewMatchLines then gives up.
            foreach (var view in doc.Views.GetStandardRhinoViews())
            {
                if (view.MainViewport.Name.Equals("Top", StringComparison.OrdinalIgnoreCase))
                {
                    return view;
                }
            }
            return null;
        }

        /// <summary>
        /// One part-plan detail on a layout page. It holds the page's main viewport id, the detail
        /// object id, the page tag and the detail's model-space outline.
        /// GenerateDetailViewMatchLines pairs these up to find overlaps.
        /// </summary>
        public struct KeyplanData : IEquatable<KeyplanData>
        {
            public Guid RhinoPageViewId;
            public Guid DetailViewObjectId;
            public String Tag;
            public Polyline Polyline;

            public override bool Equals(object obj)
            {
                if (obj is KeyplanData)
                {
                    KeyplanData other = (KeyplanData)obj;
                    return Equals(other);
                }
                return false;
            }

            /// <summary>
            /// Equality looks only at the two ids and the outline polyline, not at Tag. The
            /// match-line loop checks tags separately before it uses ==.
            /// </summary>
            public bool Equals(KeyplanData other)
            {
                return RhinoPageViewId.Equals(other.RhinoPageViewId) &&
                       DetailViewObjectId.Equals(other.DetailViewObjectId) &&
                       EqualityComparer<Polyline>.Default.Equals(Polyline, other.Polyline);
            }

            /// <summary>
            /// The hash mixes in all four fields, Tag included.
            /// </summary>
            public override int GetHashCode()
            {
                return HashCode.Combine(RhinoPageViewId, DetailViewObjectId, Tag, Polyline);
            }

            public static bool operator ==(KeyplanData left, KeyplanData right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(KeyplanData left, KeyplanData right)
            {
                return !(left == right);
            }
        }
        /// <summary>
        /// Keeps the items whose Tag equals the given tag, ignoring case through ToUpper. A null
        /// tag matches only items with a null Tag. For example, tag "a1" keeps items tagged "A1"
        /// and "a1", and tag null keeps only untagged items. The result is a new array, and the
        /// input list is not changed.
        /// </summary>
        public static KeyplanData[] FilterKeyplanDataByTag(List<KeyplanData> keyplan_data, string tag)
        {
            List<KeyplanData> filtered_keyplan_data = new List<KeyplanData>();
            foreach (var item in keyplan_data)
            {
                if (item.Tag != null && tag != null)
                {
                    if (item.Tag.ToUpper().Equals(tag.ToUpper()))
                    {
                        filtered_keyplan_data.Add(item);
                    }
                }
                else if (item.Tag == null && tag == null)
                {
                    filtered_keyplan_data.Add(item);
                }
            }
            return filtered_keyplan_data.ToArray();
        }
        /// <summary>
        /// Returns false when no template is attached or no Top view exists. Otherwise it returns
        /// true after adding keyplan outlines and match lines. The outlines are grouped by page.
        /// Each is hidden in every part-plan detail, in key-plan details on other pages and in all
        /// other details, so it stays visible in key-plan details on its own page. Match lines are
        /// drawn where the outline bounding boxes of same-tag part plans overlap. They show only in
        /// part-plan details on pages whose tag equals the pair's first tag.
        /// </summary>
        public static bool? GenerateDetailViewMatchLines(this RhinoDoc doc, bool overwrite_objects)
        {
            Dictionary<RhinoPageView, RhinoObject[]> pagemap = new Dictionary<RhinoPageView, RhinoObject[]>();
            Dictionary<Guid, List<Curve>> view_outlines = new Dictionary<Guid, List<Curve>>();
            List<KeyplanData> keyplan_data = new List<KeyplanData>();
            Dictionary<KeyValuePair<KeyplanData, KeyplanData>, RhinoObject> comparisons = new Dictionary<KeyValuePair<KeyplanData, KeyplanData>, RhinoObject>();
            // Tolerance on the overlap's height-to-width ratio. Ratios above 1.1 or below 0.9 give
            // straight match lines, and anything in between gives a diagonal.
            double margin = 0.1;

            var title_block_file = ValreLixPlugIn.Instance.TemplateFileCache;

            // Checked before any layer is touched or any object is deleted, so a missing template
            // leaves the document unchanged.
            if (!ValreLixPlugIn.Instance.TemplateIsAttached)
            {
                return false;
            }

            // All three layers come from the template file. The outline and match-line attributes
            // take their layer indices, so new objects land on those layers.
            Layer dynamic_match_plan_layer = GetKeyplanMatchlineLayer(doc);
            Layer dynamic_outline_layer = GetKeyplanOutlineLayer(doc);
            Layer dynamic_label_layer = GetKeyplanLabelLayer(doc);

            ObjectAttributes view_match_plan_attrs = doc.CreateDefaultAttributes();
            view_match_plan_attrs.LayerIndex = dynamic_match_plan_layer.Index;

            ObjectAttributes view_outline_attrs = doc.CreateDefaultAttributes();
            view_outline_attrs.LayerIndex = dynamic_outline_layer.Index;

            ObjectAttributes view_label_attrs = doc.CreateDefaultAttributes();
            view_label_attrs.LayerIndex = dynamic_label_layer.Index;

            // Only objects marked as keyplan dynamic geometry are deleted from the three layers.
            // Anything else drawn on them by hand stays. This runs before the Top-view check, so a
            // false return here can still follow deletions.
            if (overwrite_objects)
            {
                var existing_matches = doc.Objects.FindByLayer(dynamic_match_plan_layer);
                foreach (var item in existing_matches)
                {
                    if (item.GetDynamicGeometryType() == DynamicGeometryType.KeyplanGeometry)
                    {
                        doc.Objects.Delete(item, true);
                    }
                }

                var existing_outlines = doc.Objects.FindByLayer(dynamic_outline_layer);
                foreach (var item in existing_outlines)
                {
                    if (item.GetDynamicGeometryType() == DynamicGeometryType.KeyplanGeometry)
                    {
                        doc.Objects.Delete(item, true);
                    }
                }

                var existing_labels = doc.Objects.FindByLayer(dynamic_label_layer);
                foreach (var item in existing_labels)
                {
                    if (item.GetDynamicGeometryType() == DynamicGeometryType.KeyplanGeometry)
                    {
                        doc.Objects.Delete(item, true);
                    }
                }
            }


            var top_view = doc.GetModelTopView();
            if (top_view == null)
            {
                return false;
            }
            // Redraw stays off until the end so the many adds and attribute commits don't each
            // repaint. It is switched back on only on the final successful path.
            doc.Views.RedrawEnabled = false;
            var active_view = // preserve the active view
            doc.Views.ActiveView;
            // Top is made the active view for the whole generation pass. The view saved just above
            // is restored at the end.
            doc.Views.ActiveView = top_view;


            // First pass: every part-plan detail on every page view gives one KeyplanData record
            // and one outline curve. The page's own tag is stored in the record.
            foreach (var item in doc.Views.GetPageViews())
            {
                var pageview_tag = item.GetTag();
                foreach (var dv_obj in item.GetDetailViews())
                {
                    var detail_type = dv_obj.GetDetailType();
                    if (detail_type == PART_PLAN_IDENTIFIER)
                    {
                        List<Curve> crv_list = new List<Curve>();
                        keyplan_data.Add(new KeyplanData()
                        {
                            RhinoPageViewId = item.MainViewport.Id,
                            DetailViewObjectId = dv_obj.Id,
                            Tag = item.GetTag(),
                            Polyline = dv_obj.GenerateModelSpaceOutlinePolyline(),
                        });

                        // Outlines are grouped by the page view's ActiveViewportID, so each
                        // dictionary entry holds all part-plan outlines from one page.
                        if (view_outlines.ContainsKey(item.ActiveViewportID))
                        {
                            view_outlines[item.ActiveViewportID].Add(dv_obj.GenerateModelSpaceOutlinePolyline().ToPolylineCurve());
                        }
                        else
                        {
                            view_outlines.Add(item.ActiveViewportID, new List<Curve>());
                            view_outlines[item.ActiveViewportID].Add(dv_obj.GenerateModelSpaceOutlinePolyline().ToPolylineCurve());
                        }
                    }
                }
            }

            // For each page's outline group, the curves are added to the document and then given
            // hide overrides against every detail on every page.
            foreach (var outline_collection in view_outlines)
            {
                Dictionary<Curve, RhinoObject> outline_objects_lookup = new Dictionary<Curve, RhinoObject>();
                foreach (var outline in outline_collection.Value)
                {
                    // The lookup maps each curve to the object made from it, so the hide loops
                    // below can change the document object for that curve.
                    Guid objId = doc.Objects.Add(outline, view_outline_attrs);
                    RhinoObject rv_obj = doc.Objects.FindId(objId);
                    rv_obj.SetDynamicGeometryType(DynamicGeometryType.KeyplanGeometry);
                    outline_objects_lookup.Add(outline, rv_obj);
                }
                foreach (var pv in doc.Views.GetPageViews())
                {
                    foreach (var dv_obj in pv.GetDetailViews())
                    {
                        var detail_type = dv_obj.GetDetailType();
                        // Part-plan details always hide the outlines, including those on the same
                        // page.
                        if (detail_type == PART_PLAN_IDENTIFIER)
                        {
                            foreach (var outline in outline_collection.Value)
                            {
                                outline_objects_lookup[outline].Attributes.AddHideInDetailOverride(dv_obj.Id);
                                outline_objects_lookup[outline].Attributes.UserDictionary.SetDynamicGeometryType(DynamicGeometryType.KeyplanGeometry);
                                outline_objects_lookup[outline].CommitChanges();
                            }

                        }
                        else if (detail_type == KEY_PLAN_IDENTIFIER)
                        {
                            // A key-plan detail hides the group only when it sits on a different
                            // page from the one the outlines came from. On their own page they
                            // stay visible, showing where that page's part plans lie.
                            if (pv.ActiveViewportID != outline_collection.Key)
                            {

                                foreach (var outline in outline_collection.Value)
                                {
                                    outline_objects_lookup[outline].Attributes.AddHideInDetailOverride(dv_obj.Id);
                                    outline_objects_lookup[outline].Attributes.UserDictionary.SetDynamicGeometryType(DynamicGeometryType.KeyplanGeometry);
                                    outline_objects_lookup[outline].CommitChanges();
                                }
                            }
                        }
                        else
                        {
                            // Details of any other type always hide the outlines.
                            foreach (var outline in outline_collection.Value)
                            {
                                outline_objects_lookup[outline].Attributes.AddHideInDetailOverride(dv_obj.Id);
                                outline_objects_lookup[outline].Attributes.UserDictionary.SetDynamicGeometryType(DynamicGeometryType.KeyplanGeometry);
                                outline_objects_lookup[outline].CommitChanges();
                            }
                        }
                    }
                }
            }

            // Compares every ordered pair of records that share a tag. == on strings is ordinal
            // and case-sensitive, and two null tags count as equal.
            foreach (var dp in keyplan_data)
            {
                var dp_bounds = dp.Polyline.BoundingBox;

                foreach (var dp_test in keyplan_data)
                {
                    if (dp.Tag == dp_test.Tag)
                    {
                        // Skips a record compared with itself, since KeyplanData equality uses the
                        // ids and the polyline.
                        if (dp == dp_test)
                        {
                            continue;
                        }
                        var dp_test_bounds = dp_test.Polyline.BoundingBox;

                        // When one outline's bounding box fully contains the other, no match line
                        // is made, so nested part plans are never joined.
                        if (dp_test_bounds.Contains(dp_bounds) || dp_bounds.Contains(dp_test_bounds))
                        {
                            continue;
                        }

                        // BoundingBox.Intersection gives an invalid box when the two boxes don't
                        // overlap. Such pairs are skipped.
                        var intersection = BoundingBox.Intersection(dp_test_bounds, dp_bounds);

                        if (!intersection.IsValid)
                        {
                            continue;
                        }
                        var dy = intersection.Max.Y - intersection.Min.Y;
                        var dx = intersection.Max.X - intersection.Min.X;

                        // For example, an overlap from (10,0,0) to (12,8,0) has dx 2 and dy 8, so
                        // r is 4. That is above 1.1, so a vertical line is drawn at x 11 from y 0
                        // to y 8. If both spans are zero, r is NaN and fails both tests, so the
                        // diagonal branch runs.
                        var r = dy / dx;
                        Line line = Line.Unset;
                        // A tall, narrow overlap gets a vertical line through its middle in X,
                        // running its full height.
                        if (r > 1 + margin)
                        {
                            var x_mid = dx * 0.5;
                            var pt1 = new Point3d
                            {
                                X = intersection.Min.X + x_mid,
                                Y = intersection.Min.Y,
                                Z = intersection.Min.Z
                            };
                            var pt2 = new Point3d
                            {
                                X = intersection.Min.X + x_mid,
                                Y = intersection.Max.Y,
                                Z = intersection.Max.Z
                            };
                            line = new Line(pt1, pt2);
                        }
                        else if (r < 1 - margin)
                        {
                            // A wide, short overlap gets a horizontal line through its middle in
                            // Y, running its full width.
                            var y_mid = dy * 0.5;
                            var pt1 = new Point3d
                            {
                                X = intersection.Min.X,
                                Y = intersection.Min.Y + y_mid,
                                Z = intersection.Min.Z
                            };
                            var pt2 = new Point3d
                            {
                                X = intersection.Max.X,
                                Y = intersection.Min.Y + y_mid,
                                Z = intersection.Max.Z
                            };
                            line = new Line(pt1, pt2);
                        }
                        else
                        {
                            // A roughly square overlap, ratio between 0.9 and 1.1, gets a diagonal
                            // from the box's minimum corner to its maximum corner.
                            var pt1 = new Point3d
                            {
                                X = intersection.Min.X,
                                Y = intersection.Min.Y,
                                Z = intersection.Min.Z
                            };
                            var pt2 = new Point3d
                            {
                                X = intersection.Max.X,
                                Y = intersection.Max.Y,
                                Z = intersection.Max.Z
                            };
                            line = new Line(pt1, pt2);
                        }

                        // The pair is stored as (dp, dp_test), and the reversed key is checked
                        // first. So when the loop later reaches (dp_test, dp), no second line is
                        // drawn for the same two plans.
                        if (line.IsValid && !comparisons.ContainsKey(new KeyValuePair<KeyplanData, KeyplanData>(dp_test, dp)))
                        {
                            Guid lineId = doc.Objects.AddLine(line, view_match_plan_attrs);
                            RhinoObject lineRhinoObject = doc.Objects.FindId(lineId);
                            lineRhinoObject.SetDynamicGeometryType(DynamicGeometryType.KeyplanGeometry);
                            comparisons.Add(new KeyValuePair<KeyplanData, KeyplanData>(dp, dp_test), lineRhinoObject);
                        }
                    }
                }
            }

            // Second visibility pass, for match lines. Part-plan details hide lines whose first
            // record's tag differs from their page's tag. Every other detail type hides all match
            // lines.
            foreach (var page_view in doc.Views.GetPageViews())
            {
                var pgview_tag = page_view.GetTag();
                foreach (var dv_obj in page_view.GetDetailViews())
                {
                    var detail_type = dv_obj.GetDetailType();
                    if (detail_type == PART_PLAN_IDENTIFIER)
                    {
                        foreach (var match_geo in comparisons)
                        {
                            // Only the first record of the pair is checked. Both records share a
                            // tag by construction, so this is the pair's tag.
                            if (match_geo.Key.Key.Tag != pgview_tag)
                            {
                                match_geo.Value.Attributes.AddHideInDetailOverride(dv_obj.Id);
                                match_geo.Value.CommitChanges();
                            }
                        }

                    }
                    else
                    {
                        foreach (var match_geo in comparisons)
                        {
                            match_geo.Value.Attributes.AddHideInDetailOverride(dv_obj.Id);
                            match_geo.Value.CommitChanges();
                        }
                    }
                }
            }

            // Restores the view that was active before the run, then turns redraw back on and
            // repaints once.
            doc.Views.ActiveView = active_view;
            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();
            return true;
        }
        /// <summary>
        /// Returns null if the template layer can't be resolved. Otherwise it adds "generated" =
        /// true and "generated_type" = "keyplan" to the layer's user dictionary, but only when
        /// those keys are missing, so existing values are never overwritten.
        /// </summary>
        public static Layer GetKeyplanMatchlineLayer(this RhinoDoc doc)
        {
            Layer matchline_layer = doc.Layers.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache,ValreLixPlugIn.Instance.DocumentSettings.GetKeyplanMatchlineLayerId());
            if (matchline_layer == null)
                return null;
            if (!matchline_layer.UserDictionary.ContainsKey("generated"))
                matchline_layer.UserDictionary.Set("generated", true);
            if (!matchline_layer.UserDictionary.ContainsKey("generated_type"))
                matchline_layer.UserDictionary.Set("generated_type", "keyplan");
            return matchline_layer;
        }

        /// <summary>
        /// Same lookup and keyplan marking as the match-line layer, using the outline layer id from
        /// settings.
        /// </summary>
        public static Layer GetKeyplanOutlineLayer(this RhinoDoc doc)
        {
            Layer outline_layer = doc.Layers.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, ValreLixPlugIn.Instance.DocumentSettings.GetKeyplanOutlineLayerId());
            if (outline_layer == null)
                return null;
            if (!outline_layer.UserDictionary.ContainsKey("generated"))
                outline_layer.UserDictionary.Set("generated", true);
            if (!outline_layer.UserDictionary.ContainsKey("generated_type"))
                outline_layer.UserDictionary.Set("generated_type", "keyplan");
            return outline_layer;
        }

        /// <summary>
        /// Same lookup and keyplan marking, using the label layer id from settings.
        /// </summary>
        public static Layer GetKeyplanLabelLayer(this RhinoDoc doc)
        {
            Layer label_layer = doc.Layers.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, ValreLixPlugIn.Instance.DocumentSettings.GetKeyplanLabelLayerId());
            if (label_layer == null)
                return null;
            if (!label_layer.UserDictionary.ContainsKey("generated"))
                label_layer.UserDictionary.Set("generated", true);
            if (!label_layer.UserDictionary.ContainsKey("generated_type"))
                label_layer.UserDictionary.Set("generated_type", "keyplan");
            return label_layer;
        }
        /// <summary>
        /// Resolves the detail layer from the template cache without adding any user-dictionary
        /// marks.
        /// </summary>
        public static Layer GetDetailLayer(this RhinoDoc doc)
        {
            return doc.Layers.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache,ValreLixPlugIn.Instance.DocumentSettings.GetDetailLayerId());
        }

        public static void SetProjectTag(this RhinoDoc doc, string value)
        {
            // Null is stored as an empty string. Non-alphanumeric characters are removed before
            // saving, so " Site #4 " is stored as "Site4".
            var settings_value = Regex.Replace(value ?? String.Empty, "[^A-Za-z0-9]", String.Empty).Trim();
            doc.Strings.SetString(SettingKeys.PROJECT_TAG_KEY, settings_value);
        }

        /// <summary>
        /// Builds one StandardsComplianceResult in two passes. The first pass over objects looks
        /// for invalid geometry and non-flat drawings. The second pass over non-reference,
        /// non-deleted layers checks plot transparency, the naming standard, xref placement and the
        /// object types that suffixes allow. Violations and warnings are added as they are found,
        /// and nothing in the document is changed.
        /// </summary>
        public static StandardsComplianceResult StandardsAudit(this RhinoDoc doc)
        {
            var result = new StandardsComplianceResult();

            List<string> required_layers = new List<string>();
            List<string> actual_layers = new List<string>();

            // A full path matches when it starts with "L_" plus one listed three-letter code, or
            // with one of the discipline prefixes such as "ARC_". After that come letters, digits,
            // spaces, hyphens, & and +, then an optional type suffix. "L_VEG Trees_HATCH" gives
            // prefix "L_VEG" and suffix "_HATCH". Child-layer paths contain "::", which the name
            // part does not allow.
            Regex standard_layer_check_regex_match = new Regex(@"^(?<prefix>(L_(SVC|CTX|IMG|RWL|IRR|WAL|BLD|ARC|CIV|SVY|SRV|PSP|EXT|EDG|FNC|ENT|ANO|SRF|GFX|FIX|SYM|NON|DTM|EQU|VEG|DTL|XRF|OFF|BDY|REF|3DM|LTO){1})|(ARC_|CIV_|SVC_|SVY_|BDY_|CTX_|TRA_)$?)(?<name>([a-zA-Z 0-9-\&\+ ])*)(?<suffix>_HATCH|_LW|_BLOCK|_IMAGE|_MESH)?$", RegexOptions.ExplicitCapture);

            int bad_objects = 0;
            bool not_flat = false;
            // Counts every object whose geometry is invalid. Those are reported once as a single
            // violation after the loop.
            foreach (var obj in doc.Objects)
            {
                if (!obj.Geometry.IsValid)
                {
                    bad_objects++;
                }
                BoundingBox bbox = obj.Geometry.GetBoundingBox(true);
                // The first object whose tight bounding box has different minimum and maximum Z
                // adds one "not flat" warning. The flag stops any repeats.
                if (!not_flat && bbox.Min.Z != bbox.Max.Z)
                {
                    result.AddWarning(ComplianceViolationCode.GeometryNotFlat, $"The Drawing is not flat. You will need to fix this manually.");
                    not_flat = true;
                }
            }

            if (bad_objects > 0)
            {
                result.AddViolation(ComplianceViolationCode.BadObjects, $"The file contains {bad_objects} bad objects! Use [SelBad] to isolate them in the model. Bad objects must be fixed!");
            }

            foreach (var layer in doc.Layers)
            {
                if (!layer.IsReference && !layer.IsDeleted)
                {
                    // Any plot colour alpha other than 255 adds a violation, once for each such
                    // layer, with the same message each time.
                    if (layer.PlotColor.A != 255)
                    {
                        result.AddViolation(ComplianceViolationCode.LayerPlotTransparency, $"The drawing contains layers with plot transparency. Use [WTFixLayerPlotTransparency] to fix all plot transparency issues.");
                    }
                    var check = standard_layer_check_regex_match.Match(layer.FullPath);
                    if (check.Success)
                    {
                        // On "L_XRF" layers, every block instance that is not itself a reference
                        // object must have the identity transform. Each moved, scaled or rotated
                        // one adds its own violation naming the definition and the layer.
                        if (check.Groups["prefix"].Value == "L_XRF")
                        {
                            ObjectEnumeratorSettings filter = new ObjectEnumeratorSettings();
                            filter.LayerIndexFilter = layer.Index;
                            filter.ObjectTypeFilter = ObjectType.InstanceReference;
                            filter.ReferenceObjects = false;
                            var layer_obj = doc.Objects.FindByFilter(filter);
                            foreach (var item in layer_obj)
                            {
                                var block = item as InstanceObject;
                                if (block.InstanceXform != Transform.Identity)
                                {
                                    result.AddViolation(ComplianceViolationCode.ReferenceNotOnIdentity, $"Xref ({block.InstanceDefinition.Name} on layer {doc.Layers[block.Attributes.LayerIndex].Name}) has been transformed. Make sure it is at 0,0,0 and has no scaling or rotations.");
                                }
                            }
                        }
                        ObjectType suffix_type;
                        // The suffix sets the one object type allowed on the layer. "_IMAGE"
                        // allows surfaces or meshes. With no suffix, the type is None and the
                        // check is skipped.
                        switch (check.Groups["suffix"].Value)
                        {
                            case "_HATCH":
                                suffix_type = ObjectType.Hatch;
                                break;
                            case "_LW":
                                suffix_type = ObjectType.Curve;
                                break;
                            case "_BLOCK":
                                suffix_type = ObjectType.InstanceReference;
                                break;
                            case "_IMAGE":
                                suffix_type = ObjectType.Surface | ObjectType.Mesh;
                                break;
                            case "_MESH":
                                suffix_type = ObjectType.Mesh;
                                break;
                            default:
                                suffix_type = ObjectType.None;
                                break;
                        }
                        if (suffix_type != ObjectType.None)
                        {
                            // The bitwise complement selects every other object type. Finding any
                            // such non-reference object on the layer gives one violation for that
                            // layer.
                            var other_types = ~suffix_type;

                            var other_objs = doc.Objects.FindByFilter(new ObjectEnumeratorSettings() { LayerIndexFilter = layer.Index, ObjectTypeFilter = other_types, ReferenceObjects = false });
                            if (other_objs.Length > 0)
                            {
                                result.AddViolation(ComplianceViolationCode.InvalidLayerObjects, $"Layer: {layer.FullPath} contains invalid objects.");
                            }
                        }
                    }
                    else if (layer.FullPath == "Default" && doc.Objects.FindByLayer(layer).Length == 0)
                    {
                        // A "Default" layer that breaks the naming rule is only a warning while it
                        // is empty. If it holds objects, it falls through to the violation below.
                        result.AddWarning(ComplianceViolationCode.InvalidLayerName, $"Layer: {layer.FullPath} not in standard name format.");
                    }
                    else
                    {
                        // Every other layer whose full path fails the pattern is a naming
                        // violation.
                        result.AddViolation(ComplianceViolationCode.InvalidLayerName, $"Layer: {layer.FullPath} not in standard name format.");
                    }
                }
            }
            return result;
        }
    }
    /// <summary>
    /// A plain mutable record holding a message type, a violation code and the message text, each
    /// with a get/set property over a private field.
    /// </summary>
    public class StandardsComplianceRecord
    {
        ComplianceMessageType compliance_message_type;

        public ComplianceMessageType ComplianceMessageType
        {
            get { return compliance_message_type; }
            set { compliance_message_type = value; }
        }
        ComplianceViolationCode compliance_violation_code;

        public ComplianceViolationCode ComplianceViolationCode
        {
            get { return compliance_violation_code; }
            set { compliance_violation_code = value; }
        }
        string message;

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
            }
        }

        /// <summary>
        /// Formats the record as "type &gt; code &gt; message", using the enum names of the first
        /// two fields.
        /// </summary>
        public override string ToString()
        {
            return $"{compliance_message_type} > {this.ComplianceViolationCode} > {this.Message}";
        }
    }

}
