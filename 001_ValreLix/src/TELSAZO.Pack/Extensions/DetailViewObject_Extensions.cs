/*
 * Extension methods that keep per-detail settings and a companion report label for Rhino detail
 * views. Plain settings are read and written through the detail's attribute UserDictionary, while
 * scale comes from the detail geometry and the document's page and model units.
 * GetLabelInstanceDefinition finds the block definition tagged with the detail's id or creates and
 * tags a placeholder. UpdateLabelInstanceDefinition then renames it, copies strings and swaps in
 * geometry from the plugin's TemplateFileCache archive, and InsertLabelInstance places at most one
 * reference on the parent page.
 */
using Rhino.Collections;
using TELSAZO.Pack.Language;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack.Scalebar;

namespace TELSAZO.Pack.Extensions;

internal static class DetailViewObject_Extensions
{
    /// <summary>
    /// Each Get/Set pair below forwards to the same-named ArchivableDictionary extension on
    /// Attributes.UserDictionary, so the value is stored with the object's attributes rather than
    /// in the detail geometry.
    /// </summary>
    public static Guid GetDetailCurrentId(this DetailViewObject dvo)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        return dict.GetDetailCurrentId();
    }

    public static void SetDetailCurrentId(this DetailViewObject dvo, System.Guid value)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        dict.SetDetailCurrentId(value);
    }

    public static Guid GetDetailPreviousId(this DetailViewObject dvo)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        return dict.GetDetailPreviousId();
    }

    public static void SetDetailPreviousId(this DetailViewObject dvo, System.Guid value)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        dict.SetDetailPreviousId(value);
    }

    public static bool GetIgnoreScale(this DetailViewObject dvo)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        return dict.GetIgnoreScale();
    }

    public static void SetIgnoreScale(this DetailViewObject dvo, bool value)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        dict.SetIgnoreScale(value);
    }

    public static string GetDetailType(this DetailViewObject dvo)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        return dict.GetDetailType();
    }

    public static void SetDetailType(this DetailViewObject dvo, string value)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        dict.SetDetailType(value);
    }

    public static string GetDetailIdentifier(this DetailViewObject dvo)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        return dict.GetDetailIdentifier();
    }

    public static void SetDetailIdentifier(this DetailViewObject dvo, string value)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        dict.SetDetailIdentifier(value);
    }

    /// <summary>
    /// Linear search over every page view and each of its details, matching on Id; returns null
    /// when the detail or its document is null or no page holds it.
    /// </summary>
    private static RhinoPageView GetParentPageView(this DetailViewObject dvo)
    {
        if (dvo == null) return null;

        RhinoDoc doc = dvo.Document;
        if (doc == null) return null;

        foreach (RhinoPageView pv in doc.Views.GetPageViews())
        {
            foreach (DetailViewObject dvo_search in pv.GetDetailViews())
            {
                if (dvo_search.Id == dvo.Id) return pv;
            }
        }

        return null;
    }

    /// <summary>
    /// A stored Guid.Empty means no label template was set on this detail, so it falls back to the
    /// definition attached to its parent page view.
    /// </summary>
    public static Guid GetLabelArchiveInstanceDefinitionId(this DetailViewObject dvo)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        Guid result = dict.GetLabelArchiveInstanceDefinitionId();

        if (result == default)
        {
            RhinoPageView pv = dvo.GetParentPageView();
            result = pv.GetLabelArchiveInstanceDefinition().Id;
        }

        return result;
    }

    public static void SetLabelArchiveInstanceDefinitionId(this DetailViewObject dvo, Guid value)
    {
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        dict.SetLabelArchiveInstanceDefinitionId(value);
    }

    /// <summary>
    /// Resolves the id inside the plugin's cached template archive, not the open document, so the
    /// result is archive geometry to copy from.
    /// </summary>
    public static InstanceDefinitionGeometry GetLabelArchiveInstanceDefinition(this DetailViewObject dvo)
    {
        Guid id = dvo.GetLabelArchiveInstanceDefinitionId();
        File3dm archive = ValreLixPlugIn.Instance.TemplateFileCache;
        return archive.AllInstanceDefinitions.FindId(id);

    }
    /// <summary>
    /// Returns N of a 1:N scale. UnitScale(page, model) converts page units to model units; e.g.
    /// page mm and model m give 0.001, and a PageToModelRatio of 10 yields 1 / (10 × 0.001) = 100.
    /// </summary>
    public static double GetDetailScale(this DetailViewObject dvo)
    {
        RhinoDoc doc = dvo.Document;

        double model_to_real_scale =
            RhinoMath.UnitScale(doc.PageUnitSystem, doc.ModelUnitSystem);

        return 1.0 / (dvo.DetailGeometry.PageToModelRatio * model_to_real_scale);
    }

    /// <summary>
    /// Inverse of GetDetailScale: N × UnitScale(page, model) is the model length shown per one page
    /// unit; e.g. N = 100, page mm, model m gives 0.1 m per 1 mm, which is passed to SetScale.
    /// </summary>
    public static void SetDetailScale(this DetailViewObject dvo, double value)
    {
        RhinoDoc doc = dvo.Document;

        const double DETAIL_SCALE_TOLERANCE = 0.000000001;

        double model_to_real_scale =
            Rhino.RhinoMath.UnitScale(doc.PageUnitSystem, doc.ModelUnitSystem);

        double real_to_model_scale = value * model_to_real_scale;

        // A value within 1e-9 of the current scale counts as unchanged, so SetScale and
        // CommitChanges are skipped.
        if (Math.Abs(GetDetailScale(dvo) - value) < DETAIL_SCALE_TOLERANCE)
        {
            // Don't bother if the scale is the same
            return;
        }

        dvo.DetailGeometry.SetScale(
            real_to_model_scale,
            doc.ModelUnitSystem,
            1.0,
            doc.PageUnitSystem
        );

        dvo.CommitChanges();
    }

    /// <summary>
    /// Builds the label from the raw PageToModelRatio and both unit systems rather than from
    /// GetDetailScale.
    /// </summary>
    public static string GetDetailScaleString(this DetailViewObject dvo)
    {
        RhinoDoc doc = dvo.Document;
        double viewport_ratio = dvo.DetailGeometry.PageToModelRatio;
        return ScalebarHelpers.BuildScaleLabel(doc.ModelUnitSystem, doc.PageUnitSystem, viewport_ratio, null);
    }

    #region Outline Helpers

    /// <summary>
    /// Flattens the four near-plane corners of the detail's viewport to Z = 0. The corners come as
    /// two bottom then two top, so the order 0, 1, 3, 2, 0 traces the rectangle's edge instead of
    /// crossing itself.
    /// </summary>
    public static Polyline GenerateModelSpaceOutlinePolyline(this DetailViewObject dvo)
    {

        Point3d[] outline = dvo.Viewport.GetNearRect();
        for (int i = 0; i < outline.Length; i++) { outline[i].Z = 0; }
        return new Polyline(
            new Point3d[] { outline[0], outline[1], outline[3], outline[2], outline[0] }
            );
    }

    /// <summary>
    /// Adds the flattened outline with the given attributes, then hides it in this detail only
    /// through a per-detail override, so it still shows in other details and model views.
    /// </summary>
    public static RhinoObject GenerateModelSpaceOutline(this DetailViewObject dvo, ObjectAttributes object_attributes)
    {

        Polyline poly = dvo.GenerateModelSpaceOutlinePolyline();
        RhinoObject obj = dvo.Document.Objects
                          .FindId(
                            dvo.Document.Objects
                            .AddPolyline(poly, object_attributes));

        obj.Attributes.AddHideInDetailOverride(dvo.Id);

        return obj;
    }

    #endregion

    /// <summary>
    /// Each entry is true when both details agree on that field; scale uses exact equality, and the
    /// archive id includes the page fallback.
    /// </summary>
    public static Dictionary<DetailViewObjectFields, bool> CompareUserData(this DetailViewObject dvo, DetailViewObject dvo_other)
    {
        return
            new Dictionary<DetailViewObjectFields, bool>
            {
                {
                    DetailViewObjectFields.Name,
                    dvo.Name == dvo_other.Name
                },
                {
                    DetailViewObjectFields.DetailLocked,
                    dvo.DetailGeometry.IsProjectionLocked == dvo_other.DetailGeometry.IsProjectionLocked
                },
                {
                    DetailViewObjectFields.DetailScale,
                    dvo.GetDetailScale() == dvo_other.GetDetailScale()
                },
                {
                    DetailViewObjectFields.IgnoreScale,
                    dvo.GetIgnoreScale() == dvo_other.GetIgnoreScale()
                },
                {
                    DetailViewObjectFields.DetailIdentifier,
                    dvo.GetDetailIdentifier() == dvo_other.GetDetailIdentifier()
                },
                {
                    DetailViewObjectFields.DetailType,
                    dvo.GetDetailType() == dvo_other.GetDetailType()
                },

                {
                    DetailViewObjectFields.LabelSourceArchiveInstanceDefinition,
                    dvo.GetLabelArchiveInstanceDefinitionId() == dvo_other.GetLabelArchiveInstanceDefinitionId()
                },
                {
                    DetailViewObjectFields.HasLabelInstance,
                    dvo.HasLabelInstance() == dvo_other.HasLabelInstance()
                }
            };
    }

    /// <summary>
    /// Seeds the result by comparing the detail with itself, so every field starts true, then
    /// clears a field when any other detail differs; e.g. three details where one has another name
    /// give Name false and the rest true.
    /// </summary>
    public static Dictionary<DetailViewObjectFields, bool> CompareUserData(this DetailViewObject dvo, DetailViewObject[] dvos)
    {
        Dictionary<DetailViewObjectFields, bool> result = dvo.CompareUserData(dvo);

        if (dvos.Length == 0) { return result; }

        foreach (DetailViewObject current in dvos)
        {
            if (dvo != current)
            {
                Dictionary<DetailViewObjectFields, bool> comparison = dvo.CompareUserData(current);

                foreach (var kvp in comparison)
                {
                    if (kvp.Value == false)
                    {
                        result[kvp.Key] = false;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Builds names like Generated_ReportLabel_&lt;page name&gt;/&lt;identifier&gt;, using
    /// Undefined for the page name when the viewport has no parent view, then applies the default
    /// prefix.
    /// </summary>
    internal static string GetLabelInstanceDefinitionName(this DetailViewObject dvo)
    {
        if (dvo.Viewport.ParentView == null)
        {
            return ($"Generated_{TemplateObjectCategory.ReportLabel}_Undefined/{dvo.GetDetailIdentifier()}")
                    .ApplyDefaultPrefix();
        }
        else
        {
            return ($"Generated_{TemplateObjectCategory.ReportLabel}_{((RhinoPageView)dvo.Viewport.ParentView).PageName}/{dvo.GetDetailIdentifier()}")
                    .ApplyDefaultPrefix();
        }
    }

    /// <summary>
    /// Creates the label definition if needed, then passes it the detail's whole user dictionary
    /// through UpdateInstanceObjectStrings.
    /// </summary>
    internal static void TransposeUserDictionaryToInstanceObjectStrings(this DetailViewObject dvo)
    {
        InstanceDefinition label_definition = dvo.GetLabelInstanceDefinition();
        ArchivableDictionary dict = dvo.Attributes.UserDictionary;
        label_definition.UpdateInstanceObjectStrings(dict);
    }

    /// <summary>
    /// Repeated calls return the same definition because the new one is tagged with the detail's
    /// id, which FindByAssociatedDetailViewObject matches next time.
    /// </summary>
    internal static InstanceDefinition GetLabelInstanceDefinition(this DetailViewObject dvo)
    {
        RhinoDoc doc = dvo.Document;

        // Try to find an existing definition attached to the detail
        InstanceDefinition label_definition =
            doc.InstanceDefinitions.FindByAssociatedDetailViewObject(dvo.Id);
        if (label_definition != null)
        {
            return label_definition;
        }

        // Create an initial placeholder definition based on the unique definition name
        string label_definition_name = dvo.GetLabelInstanceDefinitionName();
        if (doc.InstanceDefinitions.Find(label_definition_name) != null)
        {
            label_definition_name =
                doc.InstanceDefinitions.GetUnusedInstanceDefinitionName(label_definition_name);
        }

        // The diagonal line from the origin to (10, 10, 0) is placeholder geometry;
        // UpdateLabelInstanceDefinition replaces it with the template archive's geometry.
        int label_definition_index = doc.InstanceDefinitions.Add(
            label_definition_name,
            Strings.GeneratedObjectWarning,
            Plane.WorldXY.Origin,
            new List<GeometryBase>
            {
                new Line(Plane.WorldXY.Origin, new Point3d(10, 10, 0)).ToNurbsCurve()
            });

        label_definition = doc.InstanceDefinitions[label_definition_index];

        // Tag the definition so we know which detail it is accompanying
        label_definition.SetAssociatedDetailViewObjectId(dvo.Id);

        return label_definition;
    }

    /// <summary>
    /// Brings the label definition in line with the detail: rename, copy strings, mark the
    /// category, replace geometry from the template archive, then run FlexDynamicGeometry on the
    /// result.
    /// </summary>
    internal static void UpdateLabelInstanceDefinition(this DetailViewObject dvo)
    {
        RhinoDoc doc = dvo.Document;
        File3dm archive = ValreLixPlugIn.Instance.TemplateFileCache;

        InstanceDefinition label_definition = dvo.GetLabelInstanceDefinition();

        // Make sure label definition has the correct name (it can get out of sync)
        string reference_definition_name = dvo.GetLabelInstanceDefinitionName();
        // The expected name follows the page name and detail identifier, so renaming page A1 to A2
        // leaves a stale name that is replaced here.
        if (reference_definition_name != label_definition.Name)
        {
            reference_definition_name = doc.InstanceDefinitions.GenerateUniqueName(reference_definition_name);
            doc.InstanceDefinitions.Modify(
                label_definition,
                reference_definition_name,
                Strings.GeneratedObjectWarning, true);
        }

        Guid archive_definition_id = dvo.GetLabelArchiveInstanceDefinitionId();

        label_definition.TransposeObjectStrings(dvo);
        label_definition.SetTemplateObjectCategory(TemplateObjectCategory.ReportLabel);
        label_definition.ReplaceGeometryFromArchive(doc, archive, archive_definition_id);
        label_definition.FlexDynamicGeometry(doc);
    }

    public static void InsertLabelInstance(this DetailViewObject dvo)
    {
        Rhino.RhinoDoc doc = dvo.Document;
        InstanceDefinition label_definition = dvo.GetLabelInstanceDefinition();

        // GetReferences(0) counts top-level references in the document; an existing one means the
        // label is already placed.
        if (label_definition.GetReferences(0).Length > 0) { return; } // Only one per viewport

        RhinoPageView pv = (RhinoPageView)dvo.Viewport.ParentView;

        pv.SetPageAsActive();
        doc.Views.ActiveView = pv;

        var layer = LayerTable_Extensions.GetTitleBlockLayer(doc.Layers);
        // Places the instance at the minimum corner of the detail's page-space bounding box, on
        // the title-block layer, with ViewportId set to the page's main viewport.
        doc.Objects.AddInstanceObject(
            label_definition.Index,
            Transform.Translation(new Vector3d(dvo.DetailGeometry.GetBoundingBox(false).Min)),
            new Rhino.DocObjects.ObjectAttributes
            {
                ViewportId = pv.MainViewport.Id,
                LayerIndex = layer.Index,
            });
    }

    /// <summary>
    /// Creates the label definition as a side effect when none exists yet.
    /// </summary>
    internal static InstanceObject[] GetLabelInstances(this DetailViewObject dvo)
    {
        var label_definition = dvo.GetLabelInstanceDefinition();
        return label_definition.GetReferences(0);
    }

    /// <summary>
    /// Looks the definition up without creating one; when none exists the null-conditional gives
    /// null, and null &gt; 0 is false.
    /// </summary>
    internal static bool HasLabelInstance(this DetailViewObject dvo)
    {
        return dvo.Document.InstanceDefinitions.FindByAssociatedDetailViewObject(dvo.Id)?.GetReferences(0).Length > 0;
    }
}
