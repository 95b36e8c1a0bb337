/*
 * Extension methods on a Rhino File3dm template archive that check it against a live RhinoDoc and
 * bring its block definitions into that document. Two checks validate a template: its page unit
 * system must match the document's, and its plug-in data must name a default title block
 * definition that exists in the archive. Category lookups filter the archive's instance
 * definitions by a category read from each definition's user dictionary. Two recursive import
 * routines duplicate archive objects, remap their layers, materials, dimension styles and hatch
 * patterns onto the document, and rebuild nested block definitions, reusing any document
 * definition already linked to the same source template id. The page-view overload also replaces
 * scalebar, north arrow, stamp and table-of-contents placeholders with page-specific definitions.
 */
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack.RhinoTables;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELSAZO.Pack.Extensions
{
    public static class File3dm_Extensions
    {
        /// <summary>
        /// Maps a zero or negative scale to 1.0 and returns any positive value unchanged, so -3
        /// gives 1.0 and 0.02 stays 0.02.
        /// </summary>
        private static double NormalizeDetailScaleToPaperPerModel(double raw)
        {
            if (raw <= 0.0) return 1.0;
            return raw;
        }

        /// <summary>
        /// Converts a typographic size in points to the document's page units: 72 points make an
        /// inch, then the inch is scaled to page units. For example, 12 pt on a millimetre page
        /// gives 12 / 72 = 0.1667 in × 25.4 = 4.233 mm.
        /// </summary>
        private static double PointsToPageUnits(RhinoDoc doc, double pt) => (pt / 72.0) * RhinoMath.UnitScale(UnitSystem.Inches, doc.PageUnitSystem);

        /// <summary>
        /// Returns true with an empty message when the archive and the document share a page unit
        /// system. Otherwise it returns false with a localized message that names both unit
        /// systems.
        /// </summary>
        public static bool GetAreValreLixTemplateUnitsValid(this File3dm archive, RhinoDoc doc, out string message)
        {
            message = string.Empty;
            var settings = archive.Settings;

            // Only page units are compared; a difference in model units still passes this check.
            if (settings.PageUnitSystem == doc.PageUnitSystem) return true;

            message = $"{TELSAZO.Pack.Language.Strings.PageUnitMismatchMessage1}\n\n" +
                      $"{TELSAZO.Pack.Language.Strings.PageUnitMismatchMessage2} = {doc.PageUnitSystem}\n" +
                      $"{TELSAZO.Pack.Language.Strings.PageUnitMismatchMessage3} = {settings.PageUnitSystem}\n\n" +
                      $"{TELSAZO.Pack.Language.Strings.PageUnitMismatchMessage4}";
            return false;
        }

        /// <summary>
        /// Scans the archive's plug-in data for the record whose id matches this plug-in and reads
        /// it with the validation reader. The template is valid only if that read succeeds and the
        /// default title block definition it names exists in the archive. The message is filled
        /// only in the missing-title-block case; a template with no matching record, or with a
        /// failed read, returns false with an empty message.
        /// </summary>
        public static bool GetIsValidValreLixTemplate(this File3dm archive, out string message)
        {
            message = string.Empty;

            var settings = archive.Settings;

            foreach (var p in archive.PlugInData)
            {
                if (p.PlugInId == ValreLixPlugIn.Instance.Id)
                {
                    // The title block id below is taken from DocumentSettingsForValidation, so it
                    // is looked up only after a successful TryRead of this record.
                    if (archive.PlugInData.TryRead(p, ValreLixPlugIn.Instance.Read3dmPlugInDataForValidation))
                    {
                        Guid title_block_instance_definition_id = ValreLixPlugIn.Instance.DocumentSettingsForValidation.GetDefaultTitleBlockInstanceDefinitionId();
                        InstanceDefinitionGeometry title_block_instance_definition = archive.AllInstanceDefinitions.FindId(title_block_instance_definition_id);
                        if (title_block_instance_definition == null)
                        {
                            message += $"{TELSAZO.Pack.Language.Strings.InvalidTemplateWarningMessage}";
                            // The method returns on the first matching record that reads
                            // successfully, so any later record with the same plug-in id is never
                            // examined.
                            return false;
                        }
                        return true;
                    }
                }
            }

            // Reached when no record has this plug-in's id or every matching record failed to
            // read.
            return false;
        }

        /// <summary>
        /// With sort set to true, the method returns a new array ordered by definition name; with
        /// false, the definitions keep the order they have in the archive.
        /// </summary>
        public static InstanceDefinitionGeometry[] GetTitleblockInstanceDefinitions(this File3dm archive, bool sort)
        {
            if (sort) return archive.GetInstanceDefinitionByTemplateObjectCategory(TemplateObjectCategory.Titleblock).OrderBy(c => c.Name).ToArray();
            return archive.GetInstanceDefinitionByTemplateObjectCategory(TemplateObjectCategory.Titleblock);
        }

        public static InstanceDefinitionGeometry[] GetStampInstanceDefinitions(this File3dm archive, bool sort)
        {
            if (sort) return archive.GetInstanceDefinitionByTemplateObjectCategory(TemplateObjectCategory.Stamp).OrderBy(c => c.Name).ToArray();
            return archive.GetInstanceDefinitionByTemplateObjectCategory(TemplateObjectCategory.Stamp);
        }

        public static InstanceDefinitionGeometry[] GetLabelInstanceDefinitions(this File3dm archive, bool sort)
        {
            if (sort) return archive.GetInstanceDefinitionByTemplateObjectCategory(TemplateObjectCategory.Label).OrderBy(c => c.Name).ToArray();
            return archive.GetInstanceDefinitionByTemplateObjectCategory(TemplateObjectCategory.Label);
        }

        /// <summary>
        /// Unlike the title block, stamp and label lookups, this one has no sort option and returns
        /// definitions in archive order.
        /// </summary>
        public static InstanceDefinitionGeometry[] GetScalebarInstanceDefinitions(this File3dm archive)
        {
            return archive.GetInstanceDefinitionByTemplateObjectCategory(TemplateObjectCategory.Scalebar);
        }

        public static InstanceDefinitionGeometry[] GetTableOfContentPlaceholderInstanceDefinitions(this File3dm archive)
        {
            return archive.GetInstanceDefinitionByTemplateObjectCategory(TemplateObjectCategory.TableOfContentsPlaceholder);
        }

        /// <summary>
        /// Keeps every archive definition whose user-dictionary category equals the requested one.
        /// It returns null for a null archive, because the list allocated above is then discarded,
        /// and an empty array when nothing matches.
        /// </summary>
        private static InstanceDefinitionGeometry[] GetInstanceDefinitionByTemplateObjectCategory(this File3dm archive, TemplateObjectCategory category)
        {
            var instance_definitions = new List<InstanceDefinitionGeometry>();

            if (archive == null) return null;

            foreach (var instance in archive.AllInstanceDefinitions)
            {
                if (instance.UserDictionary.GetTemplateObjectCategory() == category)
                {
                    instance_definitions.Add(instance);
                }
            }

            return instance_definitions.ToArray();
        }

        /// <summary>
        /// Turns an array of archive objects into two parallel lists for building a document block
        /// definition. Every geometry entry is added together with the attributes at the same
        /// position, and an object that is skipped is left out of both lists. Each object is
        /// duplicated before it is changed, so the archive's own objects are not modified. Nested
        /// block references are resolved depth first, so a child definition exists in the document
        /// before the parent definition that references it is added.
        /// </summary>
        public static (List<GeometryBase> geometry, List<ObjectAttributes> attributes) ImportInstanceDefinitionGeometryRecursive(this File3dm archive, RhinoPageView rhino_page_view, File3dmObject[] archive_instance_objects)
        {
            var geometry = new List<GeometryBase>();
            var attributes = new List<ObjectAttributes>();

            var doc = rhino_page_view.Document;

            for (int i = 0; i < archive_instance_objects.Count(); i++)
            {
                File3dmObject m = archive_instance_objects[i];

                var new_geometry = m.Geometry.Duplicate();
                var new_attributes = m.Attributes.Duplicate();

                try
                {
                    // Layers are matched by full path: the path of the archive layer at this index
                    // is found in the document or created there. An index of -1 is left as it is.
                    // Any exception during the lookup or creation falls back to layer 0.
                    if (new_attributes.LayerIndex != -1) 
                        new_attributes.LayerIndex = doc.Layers.FindOrCreate(archive, archive.AllLayers.FindIndex(new_attributes.LayerIndex).FullPath).Index;
                }
                catch
                {
                    new_attributes.LayerIndex = 0;
                }
                // A display order of 0 is replaced by 1; all other values, including negative
                // ones, are kept.
                if (new_attributes.DisplayOrder == 0) new_attributes.DisplayOrder = 1;
                // Only per-object materials with a real index are remapped. The archive material
                // is matched by name in the document (the second argument ignores deleted
                // materials) and is added only when no match exists, so two materials with the
                // same name are treated as one.
                if (new_attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject && new_attributes.MaterialIndex != -1)
                {
                    var material = archive.AllMaterials.FindIndex(new_attributes.MaterialIndex);
                    var material_index = doc.Materials.Find(material.Name, true);
                    if (material_index == -1) material_index = doc.Materials.Add(material);
                    new_attributes.MaterialIndex = material_index;
                }
                switch (new_geometry.ObjectType)
                {
                    case ObjectType.InstanceReference:

                        var instanceRef = (InstanceReferenceGeometry)new_geometry;
                        // The archive definition behind this reference supplies the template
                        // category that chooses the handling below.
                        var instanceDef = archive.AllInstanceDefinitions.FindId(instanceRef.ParentIdefId);
                        var template_category = instanceDef.UserDictionary.GetTemplateObjectCategory();

                        // We need to have page specific instances of these types that can have unique variables associated with each page
                        InstanceDefinition instance_definition = doc.InstanceDefinitions.FindBySourceTemplateInstanceDefinitionId(instanceRef.ParentIdefId);

                        // When no document definition is yet linked to this source id and the
                        // block is not one of the four placeholder kinds, the block's objects are
                        // imported recursively and added at the origin as a new definition. It
                        // gets a unique, prefixed name, a copy of the archive user dictionary and
                        // a link to the source id, so later references to the same template block
                        // reuse it instead of creating duplicates.
                        if (instance_definition == null && template_category != TemplateObjectCategory.ScalebarPlaceholder && template_category != TemplateObjectCategory.TableOfContentsPlaceholder && template_category != TemplateObjectCategory.StampPlaceholder && template_category != TemplateObjectCategory.NorthArrowPlaceholder)
                        {
                            var instDefObjects = instanceDef.GetInstanceDefinitionObjects(archive);
                            // The recursive call goes through this same page-view overload, so
                            // placeholders nested inside ordinary blocks are also replaced.
                            var result = ImportInstanceDefinitionGeometryRecursive(archive, rhino_page_view, instDefObjects);
                            var new_unique_name = doc.InstanceDefinitions.GenerateUniqueName(instanceDef.Name.ApplyDefaultPrefix());
                            var temp = doc.InstanceDefinitions[doc.InstanceDefinitions.Add(new_unique_name, TELSAZO.Pack.Language.Strings.GeneratedObjectWarning, Point3d.Origin, result.Item1, result.Item2)];
                            temp.UserDictionary.AddContentsFrom(instanceDef.UserDictionary);
                            temp.SetSourceTemplateInstanceDefinitionId(instanceDef.Id);
                            instance_definition = temp;
                        }

                        // Only these five categories add a reference to the output; a reference of
                        // any other category adds nothing to either list.
                        switch (template_category)
                        {
                            case TemplateObjectCategory.ScalebarPlaceholder:
                                {
                                    // The continue statements in this case skip to the next
                                    // archive object, so the placeholder produces nothing. For
                                    // example, with two detail scales and a placeholder index of
                                    // 2, the test 2 - 1 < 2 holds and the placeholder is skipped.
                                    var detailScales = rhino_page_view.GetLayoutDetailScales();
                                    if (detailScales.Length == 0)
                                        continue;

                                    int viewportIndex = instanceDef.UserDictionary.GetScalebarPlaceholderIndex();
                                    if (detailScales.Length - 1 < viewportIndex)
                                        continue;

                                    // Target width and bar height are stored in the archive's page
                                    // units and text height is stored in points; all three are
                                    // converted to the document's page units below.
                                    double targetWidthPageUnits = instanceDef.UserDictionary.GetScalebarPlaceholderTargetPaperWidth();
                                    var barHeightPageUnits = instanceDef.UserDictionary.GetTemplateScalebarPlaceholderBarHeight();
                                    var textHeightPt = instanceDef.UserDictionary.GetTemplateScalebarPlaceholderTextHeightPt();
                                    var textHeightPageUnits = PointsToPageUnits(doc, textHeightPt);
                                    int targetDesiredStops = instanceDef.UserDictionary.GetScalebarPlaceholderTargetStops();
                                    var titleText = TELSAZO.Pack.Language.Strings.Scalebar;

                                    var placeholderStyle = instanceDef.UserDictionary.GetTemplateScalebarPlaceholderStyle();

                                    var modelUnitSystem = doc.ModelUnitSystem;
                                    var pageUnitSystem = doc.PageUnitSystem;
                                    // If the archive uses inches and the document uses
                                    // millimetres, the factor is 25.4, so a stored target width of
                                    // 2 becomes 50.8 mm.
                                    var paperUnitsPerArchiveUnits = RhinoMath.UnitScale(archive.Settings.PageUnitSystem, pageUnitSystem);
                                    var targetWidthPaperUnits = targetWidthPageUnits * paperUnitsPerArchiveUnits;
                                    var barHeightPaperUnits = barHeightPageUnits * paperUnitsPerArchiveUnits;

                                    // The raw detail scale is used directly as model units per
                                    // paper unit, and its reciprocal gives paper units per model
                                    // unit. A raw value of 100 gives 0.01 paper per model; a
                                    // non-positive raw value falls back to 1.0 for the reciprocal
                                    // but is still passed unchanged as modelPerPaper.
                                    var rawDetailScale = detailScales[viewportIndex];
                                    var detailScalePaperPerModel = rawDetailScale > 0.0 ? 1.0 / rawDetailScale : 1.0;
                                    var modelPerPaper = rawDetailScale;

                                    // The returned definition's Id becomes the target of the new
                                    // reference. The size it receives depends on the detail scale,
                                    // the model unit system, the paper name code and the
                                    // placeholder's style settings.
                                    var scalebar_instance = InstanceDefinitionScalebar.FindScaleBar(
                                        doc.InstanceDefinitions,
                                        archive,
                                        modelUnitSystem,
                                        detailScalePaperPerModel,
                                        modelPerPaper,
                                        targetWidthPaperUnits,
                                        targetDesiredStops,
                                        rhino_page_view.GetPaperNameCode(),
                                        textHeightPageUnits,
                                        barHeightPaperUnits,
                                        placeholderStyle,
                                        titleText
                                    );

                                    var preservedTransform = instanceRef.Xform.StripScaling();

                                    geometry.Add(new InstanceReferenceGeometry(scalebar_instance.Id, preservedTransform));
                                    attributes.Add(new_attributes);
                                    break;
                                }

                            case TemplateObjectCategory.NorthArrowPlaceholder:
                                {
                                    // No arrow is placed when the page hides north or when the
                                    // title block names no north arrow definition; leaving the
                                    // inner switch here adds nothing to the output.
                                    if (!rhino_page_view.GetShowNorth()) break;
                                    var north_arrow_idef = rhino_page_view.GetTitleblockArchiveInstanceDefinition().UserDictionary.GetNorthArrowArchiveInstanceDefinition();
                                    if (!north_arrow_idef.HasId) break;

                                    // Rotate around z axis origin to northangle
                                    instanceRef.Xform.DecomposeRigid(out Vector3d t, out Transform rOnly, doc.ModelAbsoluteTolerance);
                                    // DecomposeRigid supplies the reference's translation, so the
                                    // rotation turns about the Z axis through the insertion point
                                    // and the arrow rotates in place. The angle is negated and
                                    // converted from degrees, so a north angle of 90 rotates the
                                    // arrow a quarter-turn clockwise.
                                    var rNorth = Transform.Rotation(-RhinoMath.ToRadians(rhino_page_view.GetNorthAngle()), new Point3d(t));
                                    // This changes only the duplicated reference; the rotated
                                    // Xform is used by both branches below.
                                    instanceRef.Transform(rNorth);

                                    // The arrow's own template definition, not the placeholder's,
                                    // is imported once and linked by its source id; on later pages
                                    // and passes the existing document definition is referenced
                                    // instead.
                                    var northArrowDef = doc.InstanceDefinitions.FindBySourceTemplateInstanceDefinitionId(north_arrow_idef.Id);
                                    if (northArrowDef == null)
                                    {
                                        var instDefObjects = north_arrow_idef.GetInstanceDefinitionObjects(archive);
                                        var result = archive.ImportInstanceDefinitionGeometryRecursive(rhino_page_view, instDefObjects);
                                        var new_unique_name = doc.InstanceDefinitions.GenerateUniqueName(north_arrow_idef.Name.ApplyDefaultPrefix());
                                        var temp = doc.InstanceDefinitions[doc.InstanceDefinitions.Add(new_unique_name, TELSAZO.Pack.Language.Strings.GeneratedObjectWarning, Point3d.Origin, result.Item1, result.Item2)];
                                        temp.UserDictionary.AddContentsFrom(north_arrow_idef.UserDictionary);
                                        temp.SetSourceTemplateInstanceDefinitionId(north_arrow_idef.Id);
                                        geometry.Add(new InstanceReferenceGeometry(temp.Id, instanceRef.Xform));
                                        attributes.Add(new_attributes);
                                    }
                                    else
                                    {
                                        geometry.Add(new InstanceReferenceGeometry(northArrowDef.Id, instanceRef.Xform));
                                        attributes.Add(new_attributes);
                                    }
                                    break;
                                }
                            case TemplateObjectCategory.StampPlaceholder:
                                {
                                    // The stamp is chosen per page view and follows the same
                                    // reuse-or-import pattern as the north arrow, keeping the
                                    // placeholder's transform without any change.
                                    var stamp_idef = rhino_page_view.GetStampArchiveInstanceDefinition();
                                    if (!stamp_idef.HasId) break;

                                    var stampDef = doc.InstanceDefinitions.FindBySourceTemplateInstanceDefinitionId(stamp_idef.Id);
                                    if (stampDef == null)
                                    {
                                        var instDefObjects = stamp_idef.GetInstanceDefinitionObjects(archive);
                                        var result = ImportInstanceDefinitionGeometryRecursive(archive, rhino_page_view, instDefObjects);
                                        var new_unique_name = doc.InstanceDefinitions.GenerateUniqueName(stamp_idef.Name.ApplyDefaultPrefix());
                                        var temp = doc.InstanceDefinitions[doc.InstanceDefinitions.Add(new_unique_name, TELSAZO.Pack.Language.Strings.GeneratedObjectWarning, Point3d.Origin, result.Item1, result.Item2)];
                                        temp.UserDictionary.AddContentsFrom(stamp_idef.UserDictionary);
                                        temp.SetSourceTemplateInstanceDefinitionId(stamp_idef.Id);
                                        geometry.Add(new InstanceReferenceGeometry(temp.Id, instanceRef.Xform));
                                        attributes.Add(new_attributes);
                                    }
                                    else
                                    {
                                        geometry.Add(new InstanceReferenceGeometry(stampDef.Id, instanceRef.Xform));
                                        attributes.Add(new_attributes);
                                    }
                                    break;
                                }
                            case TemplateObjectCategory.TableOfContentsPlaceholder:
                                {
                                    // The placeholder's filter key is resolved against the page
                                    // name and the drawing categories from the live document
                                    // settings. The resulting key, together with the placeholder's
                                    // id and name, is passed to GetOrCreateTOCForPlaceholder to
                                    // obtain the table definition.
                                    var drawingCategories = ValreLixPlugIn.Instance.DocumentSettings.GetDrawingCategories();
                                    var placeholderFilter = instanceDef.UserDictionary.GetTOCPlaceholderFilter();
                                    var resolvedFilter = TELSAZO.Pack.RhinoTables.Builders.TOCBuilder
                                        .ResolveFilterKey(placeholderFilter, rhino_page_view.PageName, drawingCategories);
                                    var tocDef = doc.InstanceDefinitions.GetOrCreateTOCForPlaceholder(
                                        instanceDef.Id, instanceDef.Name, resolvedFilter);

                                    // Every table setting is copied from the placeholder's user
                                    // dictionary onto the document definition each time the
                                    // placeholder is imported, so the definition carries the
                                    // template's current values.
                                    tocDef.SetTOCPlaceholderMinTableWidth(instanceDef.UserDictionary.GetTOCPlaceholderMinTableWidth());
                                    tocDef.SetTOCPlaceholderIncludeHeaderRow(instanceDef.UserDictionary.GetTOCPlaceholderIncludeHeaderRow());
                                    tocDef.SetTOCPlaceholderIncludeTitle(instanceDef.UserDictionary.GetTOCPlaceholderIncludeTitle());
                                    tocDef.SetTOCPlaceholderIncludeDescription(instanceDef.UserDictionary.GetTOCPlaceholderIncludeDescription());
                                    tocDef.SetTOCPlaceholderUnderlineStyle(instanceDef.UserDictionary.GetTOCPlaceholderUnderlineStyle());
                                    tocDef.SetTOCPlaceholderBaseFontSizePaperUnits(instanceDef.UserDictionary.GetTOCPlaceholderBaseFontSizePaperUnits());
                                    tocDef.SetTOCPlaceholderDrawBorder(instanceDef.UserDictionary.GetTOCPlaceholderDrawBorder());
                                    tocDef.SetTOCPlaceholderCellPadding(instanceDef.UserDictionary.GetTOCPlaceholderCellPadding());
                                    tocDef.SetTOCPlaceholderChromePadding(instanceDef.UserDictionary.GetTOCPlaceholderChromePadding());
                                    tocDef.SetTOCPlaceholderForceUpperCase(instanceDef.UserDictionary.GetTOCPlaceholderForceUpperCase());
                                    tocDef.SetTOCPlaceholderSectionHeightMultiplier(instanceDef.UserDictionary.GetTOCPlaceholderSectionHeightMultiplier());
                                    tocDef.SetTOCPlaceholderSectionFontName(instanceDef.UserDictionary.GetTOCPlaceholderSectionFontName());
                                    tocDef.SetTOCPlaceholderSectionBold(instanceDef.UserDictionary.GetTOCPlaceholderSectionBold());
                                    tocDef.SetTOCPlaceholderDataHeightMultiplier(instanceDef.UserDictionary.GetTOCPlaceholderDataHeightMultiplier());
                                    tocDef.SetTOCPlaceholderDataFontName(instanceDef.UserDictionary.GetTOCPlaceholderDataFontName());
                                    tocDef.SetTOCPlaceholderShowScaleColumn(instanceDef.UserDictionary.GetTOCPlaceholderShowScaleColumn());
                                    tocDef.SetTOCPlaceholderShowRevisionColumn(instanceDef.UserDictionary.GetTOCPlaceholderShowRevisionColumn());
                                    tocDef.SetTOCPlaceholderHeaderHeightMultiplier(instanceDef.UserDictionary.GetTOCPlaceholderHeaderHeightMultiplier());
                                    tocDef.SetTOCPlaceholderHeaderFontName(instanceDef.UserDictionary.GetTOCPlaceholderHeaderFontName());
                                    tocDef.SetTOCPlaceholderHeaderBold(instanceDef.UserDictionary.GetTOCPlaceholderHeaderBold());
                                    tocDef.SetTOCPlaceholderTableTitleHeightMultiplier(instanceDef.UserDictionary.GetTOCPlaceholderTableTitleHeightMultiplier());
                                    tocDef.SetTOCPlaceholderTableTitleFontName(instanceDef.UserDictionary.GetTOCPlaceholderTableTitleFontName());
                                    tocDef.SetTOCPlaceholderTableTitleBold(instanceDef.UserDictionary.GetTOCPlaceholderTableTitleBold());
                                    tocDef.SetTOCPlaceholderTableDescriptionHeightMultiplier(instanceDef.UserDictionary.GetTOCPlaceholderTableDescriptionHeightMultiplier());
                                    tocDef.SetTOCPlaceholderTableDescriptionFontName(instanceDef.UserDictionary.GetTOCPlaceholderTableDescriptionFontName());
                                    tocDef.SetTOCPlaceholderTableDescriptionBold(instanceDef.UserDictionary.GetTOCPlaceholderTableDescriptionBold());
                                    // The unresolved filter is stored as the placeholder filter,
                                    // and the resolved key is stored separately on the next line.
                                    tocDef.SetTOCPlaceholderFilter(placeholderFilter);
                                    tocDef.SetTOCPlaceholderShowSectionRowWhenFiltered(instanceDef.UserDictionary.GetTOCPlaceholderShowSectionRowWhenFiltered());
                                    tocDef.SetGeneratedTOCResolvedFilter(resolvedFilter);

                                    geometry.Add(new InstanceReferenceGeometry(tocDef.Id, instanceRef.Xform));
                                    attributes.Add(new_attributes);
                                    break;
                                }
                            // An ordinary block is referenced through the document definition
                            // found or created above; if there is none, the reference is dropped.
                            case TemplateObjectCategory.Unknown:
                                {
                                    if (instance_definition == null)
                                    {
                                        break;
                                    }

                                    geometry.Add(new InstanceReferenceGeometry(instance_definition.Id, instanceRef.Xform));
                                    attributes.Add(new_attributes);
                                    break;
                                }
                        }
                        break;
                    case ObjectType.Annotation:
                        // Dimension styles are matched by id. When the document lacks this id, the
                        // archive style is added as a non-reference style, and the annotation
                        // keeps its original style id.
                        var style_id = ((AnnotationBase)new_geometry).DimensionStyleId;
                        if (doc.DimStyles.FindId(style_id) == null) doc.DimStyles.Add(archive.AllDimStyles.FindId(style_id), false);
                        geometry.Add(new_geometry);
                        attributes.Add(new_attributes);
                        break;
                    case ObjectType.Hatch:
                        var hatch = (Hatch)new_geometry;
                        // The archive's pattern index is mapped to a document pattern index by
                        // FindOrCreateByCachedIndex and written onto the duplicated hatch.
                        var hatch_pattern_index = doc.HatchPatterns.FindOrCreateByCachedIndex(archive, hatch.PatternIndex);
                        hatch.PatternIndex = hatch_pattern_index;
                        geometry.Add(hatch);
                        attributes.Add(new_attributes);
                        break;
                    // All other geometry passes through unchanged apart from the attribute
                    // remapping above.
                    default:
                        geometry.Add(new_geometry);
                        attributes.Add(new_attributes);
                        break;
                }
            }


            // The two lists have equal length and the same order, ready for
            // InstanceDefinitions.Add.
            return (geometry, attributes);
        }

        /// <summary>
        /// Uses the same remapping as the page-view overload but does no placeholder replacement,
        /// and its recursion stays in this overload. A placeholder reference survives only if the
        /// document already has a definition linked to its source id; every other block reference
        /// is imported or reused.
        /// </summary>
        public static (List<GeometryBase> geometry, List<ObjectAttributes> attributes) ImportInstanceDefinitionGeometryRecursive(this File3dm archive, RhinoDoc doc, File3dmObject[] archive_instance_objects)
        {
            var geometry = new List<GeometryBase>();
            var attributes = new List<ObjectAttributes>();

            for (int i = 0; i < archive_instance_objects.Count(); i++)
            {
                var m = archive_instance_objects[i];

                var new_geometry = m.Geometry.Duplicate();
                var new_attributes = m.Attributes.Duplicate();

                try
                {
                    if (new_attributes.LayerIndex != -1)
                        new_attributes.LayerIndex = doc.Layers.FindOrCreate(archive, archive.AllLayers.FindIndex(new_attributes.LayerIndex).FullPath).Index;
                }
                catch
                {
                    new_attributes.LayerIndex = 0;
                }
                if (new_attributes.DisplayOrder == 0) new_attributes.DisplayOrder = 1;
                if (new_attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject && new_attributes.MaterialIndex != -1)
                {
                    var material = archive.AllMaterials.FindIndex(new_attributes.MaterialIndex);
                    var material_index = doc.Materials.Find(material.Name, true);
                    if (material_index == -1) material_index = doc.Materials.Add(material);
                    new_attributes.MaterialIndex = material_index;
                }
                switch (new_geometry.ObjectType)
                {
                    case ObjectType.InstanceReference:

                        var instanceRef = (InstanceReferenceGeometry)new_geometry;
                        var instanceDef = archive.AllInstanceDefinitions.FindId(instanceRef.ParentIdefId);
                        var doc_instance_definition = doc.InstanceDefinitions.FindBySourceTemplateInstanceDefinitionId(instanceRef.ParentIdefId);
                        var template_category = instanceDef.UserDictionary.GetTemplateObjectCategory();

                        if (doc_instance_definition == null && template_category != TemplateObjectCategory.ScalebarPlaceholder && template_category != TemplateObjectCategory.TableOfContentsPlaceholder && template_category != TemplateObjectCategory.StampPlaceholder && template_category != TemplateObjectCategory.NorthArrowPlaceholder)
                        {
                            var instDefObjects = instanceDef.GetInstanceDefinitionObjects(archive);
                            var result = ImportInstanceDefinitionGeometryRecursive(archive, doc, instDefObjects);
                            var new_unique_name = doc.InstanceDefinitions.GenerateUniqueName(instanceDef.Name.ApplyDefaultPrefix());
                            var temp = doc.InstanceDefinitions[doc.InstanceDefinitions.Add(new_unique_name, TELSAZO.Pack.Language.Strings.GeneratedObjectWarning, Point3d.Origin, result.Item1, result.Item2)];
                            temp.UserDictionary.AddContentsFrom(instanceDef.UserDictionary);
                            temp.SetSourceTemplateInstanceDefinitionId(instanceDef.Id);
                            // The category is also written explicitly on the new definition, in
                            // addition to the copied user dictionary.
                            temp.SetTemplateObjectCategory(instanceDef.UserDictionary.GetTemplateObjectCategory());
                            doc_instance_definition = temp;
                        }
                        // This is reached with a null definition only for a placeholder category
                        // that no document definition is linked to; such a reference is left out
                        // of both lists.
                        if (doc_instance_definition == null) break;
                        geometry.Add(new InstanceReferenceGeometry(doc_instance_definition.Id, instanceRef.Xform));
                        attributes.Add(new_attributes);
                        break;
                    case ObjectType.Annotation:
                        var style_id = ((AnnotationBase)new_geometry).DimensionStyleId;
                        if (doc.DimStyles.FindId(style_id) == null) doc.DimStyles.Add(archive.AllDimStyles.FindId(style_id), false);
                        geometry.Add(new_geometry);
                        attributes.Add(new_attributes);
                        break;
                    case ObjectType.Hatch:
                        var hatch = (Hatch)new_geometry;
                        var hatch_pattern_index = doc.HatchPatterns.FindOrCreateByCachedIndex(archive, hatch.PatternIndex);
                        hatch.PatternIndex = hatch_pattern_index;
                        geometry.Add(hatch);
                        attributes.Add(new_attributes);
                        break;
                    default:
                        geometry.Add(new_geometry);
                        attributes.Add(new_attributes);
                        break;
                }
            }


            // Returns the parallel geometry and attribute lists, paired by position.
            return (geometry, attributes);
        }

    }
}
