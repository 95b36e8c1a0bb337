/*
 * Extension methods that keep Rhino block definitions in step with plug-in data. Most members read
 * or write single values in the definition's user dictionary. The larger methods either rewrite
 * the definition's geometry or push text values onto every placed reference. FlexDynamicGeometry
 * measures a detail's block contents and stretches flagged curves to that box.
 * ReplaceGeometryFromArchive imports geometry from a 3dm archive and uses ComputeGeometrySignature
 * to skip imports that match the last recorded one. The TransposeObjectStrings overloads copy
 * project, layout, revision and detail values into each reference's user strings, and state
 * between calls lives in the user dictionary and the plug-in's idle-pass flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Serilog;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.FileIO;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack.Data;

namespace TELSAZO.Pack.Extensions
{
    /// <summary>
    /// The values contained in these dictionaries become assigned to any references of the instance definition.
    /// </summary>
    public static class InstanceDefinition_Extensions
    {
        // Set an InstanceDefinition's UnitSystem through reflection. The property is looked up once at static init
        // and the cached setter is called (or skipped silently if missing or not writable).
        private static readonly PropertyInfo _unitSystemProperty = typeof(InstanceDefinition).GetProperty("UnitSystem");

        /// <summary>
        /// Returns without work when the definition is null, already has the requested units, or
        /// the cached property is missing or read-only. A failure inside the setter is written to
        /// the Rhino command line and swallowed, so callers never get an exception and cannot tell
        /// from the call whether the units changed.
        /// </summary>
        internal static void TrySetUnitSystem(this InstanceDefinition idef, UnitSystem unitSystem)
        {
            if (idef == null) return;
            // Comparing first means an unchanged value costs no reflective call.
            if (idef.UnitSystem == unitSystem) return;
            if (_unitSystemProperty == null || !_unitSystemProperty.CanWrite) return;
            try
            {
                // PropertyInfo.SetValue wraps exceptions thrown by the setter in a
                // TargetInvocationException, so the message logged below may be the wrapper's text
                // rather than the setter's own.
                _unitSystemProperty.SetValue(idef, unitSystem);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine($"Warning: Unable to set instance definition unit system. {e.Message}");
            }
        }

        /// <summary>
        /// Check the geometries inside a given DetailViewObject's InstanceDefinition,
        /// If any are marked to extend to the bounding box, extend them to the bounding box of the definition's contents.
        /// </summary>
        internal static void FlexDynamicGeometry(this InstanceDefinition idef, RhinoDoc doc)
        {
            // Only definitions linked to a detail view object are processed; Guid.Empty here means
            // no link is stored and the definition is left as it is.
            var viewId = idef.GetAssociatedDetailViewObjectId();
            if (viewId == Guid.Empty) return;

            // Find the dvo object and only proceed if it exists and is really what we're expecting.
            var dvoRO = doc.Objects.Find(viewId);
            // An id that no longer resolves, or that resolves to something other than a detail
            // view object, ends the method before any geometry is touched.
            if (dvoRO == null) return;
            if (dvoRO is not DetailViewObject) return;

            // Iterate from inside to find target geometries (and part of their bounding boxes)
            var rhinoObjects = idef.GetObjects();
            // Geometry and attributes are kept as two parallel lists, index for index, which is
            // the shape ModifyGeometry takes; every branch of the second loop appends to both so
            // the lists never drift apart.
            var geometry = new List<GeometryBase>();
            var attributes = new List<ObjectAttributes>();
            // BoundingBox.Empty is not valid until something is unioned in. If no child
            // contributes, the IsValid check in the second loop keeps every curve unchanged.
            BoundingBox contentBB = BoundingBox.Empty;
            foreach (var child in rhinoObjects)
            {
                // Union the scope of the visible project's contents into the running bounding box.
                if (child.ObjectType == ObjectType.Annotation)
                {
                    // Annotations count toward the box only when they are text carrying the title
                    // field. Other annotations, such as dimensions or leaders, and text without
                    // the field are left out of the measured extent.
                    if (child is TextObject textObject)
                    {
                        if (Regex.IsMatch(textObject.TextGeometry.RichText, TITLE_PATTERN))
                        {
                            // The title field is replaced by the detail view's name on a
                            // duplicate. The box is then taken from the text with the name in
                            // place of the field expression, and the duplicate itself is used only
                            // for that measurement.
                            TextEntity? newText = (TextEntity?)textObject.DuplicateGeometry();
                            newText.RichText = Regex.Replace(newText.RichText, TITLE_PATTERN, dvoRO.Name ?? string.Empty);
                            contentBB.Union(newText.GetBoundingBox(true));
                        }
                    }

                    // Every annotation skips the general union below, whether or not its text
                    // matched the title pattern.
                    continue;
                }

                // Each non-annotation child widens the running box with its tight bounding box.
                contentBB.Union(child.Geometry.GetBoundingBox(true));
            }

            // Process target geometries
            foreach (var child in rhinoObjects)
            {
                // Children without the extend flag are kept exactly as they are, with their own
                // attributes.
                if (child.GetDynamicGeometryType() != DynamicGeometryType.ExtendToBoundingBox)
                {
                    geometry.Add(child.Geometry);
                    attributes.Add(child.Attributes);
                    continue;
                }

                // A flag on anything other than a curve has no effect; the object is carried over
                // unchanged.
                if (child.ObjectType != ObjectType.Curve)
                {
                    geometry.Add(child.Geometry);
                    attributes.Add(child.Attributes);
                    continue;
                }

                var childGeometry = (Curve)child.Geometry;

                // Proceed with extending the geometry to the bounding box.
                if (!contentBB.IsValid)
                {
                    // With no measured extent there is nothing to extend to, so the curve is kept
                    // as it was.
                    geometry.Add(child.Geometry);
                    attributes.Add(child.Attributes);
                    continue;
                }

                // resisrict this behaviors to planar 2d projections
                if (contentBB.Min.Z != 0) {geometry.Add(child.Geometry);attributes.Add(child.Attributes);continue;}
                // Together with the Min.Z check above, both Z extremes must be exactly zero, so
                // the box lies flat in the world XY plane. A content box with any height, even a
                // tiny one, leaves every flagged curve unextended.
                if (contentBB.Max.Z != 0) {geometry.Add(child.Geometry);attributes.Add(child.Attributes);continue;}

                // With a flat box the first four corners trace the bottom rectangle in order, and
                // repeating corners[0] closes the loop. For example, a box from (0,0,0) to
                // (100,50,0) gives (0,0)→(100,0)→(100,50)→(0,50)→(0,0).
                Point3d[] corners = contentBB.GetCorners();
                PolylineCurve bbPolyline = new PolylineCurve(
                    new[]
                    {
                        corners[0], corners[1], corners[2], corners[3], corners[0]
                    }
                );

                // Only the curve's end is extended, by a straight line, until it meets the
                // rectangle. For example, a line from (20,25) to (60,25) inside the box above
                // becomes (20,25) to (100,25), while its start stays at (20,25).
                Curve? extendedCurve;

                // Ensure EXTEND at END only
                extendedCurve = childGeometry.ExtendByLine(
                    CurveEnd.End,
                    new List<GeometryBase>
                    {
                        bbPolyline
                    }
                );

                // A null result means the extension could not be made; the original curve is kept
                // so the object does not drop out of the rebuilt definition.
                if (extendedCurve == null)
                {
                    geometry.Add(child.Geometry);
                    attributes.Add(child.Attributes);
                    continue;
                }

                // The extended copy takes the place of the original but keeps the child's
                // attributes, so layer, color and other properties carry over.
                geometry.Add(extendedCurve);
                attributes.Add(child.Attributes);
            }

            // The definition is rewritten with the rebuilt lists on every call that reaches this
            // point, whether or not any curve changed. This path computes no signature and does
            // not set the plug-in's modified flag.
            doc.InstanceDefinitions.ModifyGeometry(
                idef.Index,
                geometry,
                attributes
            );
        }

        /// <summary>
        /// Replaces the geometry of an existing instance definition with geometry extracted from a source archive.
        /// </summary>
        /// <remarks>This method only updates the instance definition if the geometry to be imported differs from the current geometry,
        /// as determined by a signature comparison. The update operation is skipped if the signatures match, avoiding unnecessary modifications.</remarks>
        /// <param name="idef">The instance definition to update with new geometry.</param>
        /// <param name="doc">The Rhino document containing the instance definition.</param>
        /// <param name="archive">The file archive from which to import the replacement geometry.</param>
        /// <param name="id">The identifier of the instance definition geometry to import from the archive.</param>
        /// <param name="rhino_page_view">Rhino page view whose data is used as substitutions in text objects</param>
        internal static void ReplaceGeometryFromArchive(this InstanceDefinition idef, RhinoDoc doc, File3dm archive, Guid id, RhinoPageView rhino_page_view)
        {
            // The id is looked up among the archive's definitions; an unknown id leaves the
            // document's definition untouched.
            var idef_geom = archive.AllInstanceDefinitions.FindId(id);
            if (idef_geom == null) return;

            var file3dmObjects = idef_geom.GetInstanceDefinitionObjects(archive);
            // This overload hands the page view to the recursive import, while the overload below
            // hands it the document. Both then follow the same compare, modify and record steps.
            var import_data = archive.ImportInstanceDefinitionGeometryRecursive(rhino_page_view, file3dmObjects);
            
            // The signature is computed from the imported lists before anything changes and
            // compared with the value an earlier call stored on this definition.
            var importSignature = ComputeGeometrySignature(import_data.geometry, import_data.attributes);
            // A missing key means no earlier import was recorded, so the first call on a
            // definition always writes its geometry.
            if (idef.UserDictionary.TryGetString(ObjectStringKeys.GENERATED_GEOMETRY_SIGNATURE, out var existingSignature) &&
                existingSignature == importSignature)
            {
                return;
            }

            // The plug-in flag is set only when Rhino reports that the replacement succeeded; a
            // skipped or failed update leaves the flag as it was.
            if (doc.InstanceDefinitions.ModifyGeometry(idef.Index, import_data.geometry, import_data.attributes))
                ValreLixPlugIn.Instance.GeometryModifiedThisIdlePass = true;

            // The new signature is stored after the modify attempt, whatever its result, so a
            // repeat call with identical archive content returns at the comparison above.
            idef.UserDictionary.Set(ObjectStringKeys.GENERATED_GEOMETRY_SIGNATURE, importSignature);
        }
        /// <summary>
        /// Replaces the geometry of an existing instance definition with geometry extracted from a source archive.
        /// </summary>
        /// <remarks>This method only updates the instance definition if the geometry to be imported differs from the current geometry,
        /// as determined by a signature comparison. The update operation is skipped if the signatures match, avoiding unnecessary modifications.</remarks>
        /// <param name="idef">The instance definition to update with new geometry.</param>
        /// <param name="doc">The Rhino document containing the instance definition.</param>
        /// <param name="archive">The file archive from which to import the replacement geometry.</param>
        /// <param name="id">The identifier of the instance definition geometry to import from the archive.</param>
        internal static void ReplaceGeometryFromArchive(this InstanceDefinition idef, RhinoDoc doc, File3dm archive, Guid id)
        {
            var idef_geom = archive.AllInstanceDefinitions.FindId(id);
            if (idef_geom == null) return;

            var file3dmObjects = idef_geom.GetInstanceDefinitionObjects(archive);
            // Same steps as the overload above; only the import receives the document instead of a
            // page view.
            var import_data = archive.ImportInstanceDefinitionGeometryRecursive(doc, file3dmObjects);
            
            // Signatures from both overloads share one key, so a document import and a page-view
            // import that produce the same lists count as unchanged.
            var importSignature = ComputeGeometrySignature(import_data.geometry, import_data.attributes);
            if (idef.UserDictionary.TryGetString(ObjectStringKeys.GENERATED_GEOMETRY_SIGNATURE, out var existingSignature) &&
                existingSignature == importSignature)
            {
                return;
            }

            // As in the page-view overload, the flag is raised only on a reported success.
            if (doc.InstanceDefinitions.ModifyGeometry(idef.Index, import_data.geometry, import_data.attributes))
                ValreLixPlugIn.Instance.GeometryModifiedThisIdlePass = true;

            // Stored unconditionally, as in the page-view overload.
            idef.UserDictionary.Set(ObjectStringKeys.GENERATED_GEOMETRY_SIGNATURE, importSignature);
        }

        /// <summary>
        /// Builds one text record per geometry item and hashes the whole string. Equal lists in
        /// equal order give equal signatures, while reordering items or changing any recorded field
        /// gives a different one.
        /// </summary>
        internal static string ComputeGeometrySignature(List<GeometryBase> geometry, List<ObjectAttributes> attributes)
        {
            // Records are appended in list order, so the position of each item is part of what
            // gets hashed.
            var sb = new StringBuilder();

            for (var i = 0; i < geometry.Count; i++)
            {
                var geom = geometry[i];
                // Attributes are matched by index. When the attribute list is shorter than the
                // geometry list, the extra geometry items get no attribute section.
                var attr = i < attributes.Count ? attributes[i] : null;

                // Each record starts with the numeric object type, for example 4 for a curve,
                // followed by '|'.
                sb.Append((int)geom?.ObjectType).Append('|');

                if (geom != null)
                {
                    // Use bounding box for comparison instead of full geometry
                    var bbox = geom.GetBoundingBox(true);
                    // Only the tight bounding box, to six decimals, stands for the shape, so two
                    // shapes with the same box and the same extra fields below give the same
                    // record. For example, a line from (0,0,0) to (10,0,0) writes
                    // 0.000000,0.000000,0.000000,10.000000,0.000000,0.000000.
                    sb.Append($"{bbox.Min.X:F6},{bbox.Min.Y:F6},{bbox.Min.Z:F6},{bbox.Max.X:F6},{bbox.Max.Y:F6},{bbox.Max.Z:F6}").Append('|');

                    // Include additional properties that affect visual representation
                    switch (geom)
                    {
                        // Text adds its plain content, height, style id, justification and
                        // override flag, so editing the words changes the signature even when the
                        // box stays the same.
                        case TextEntity text:
                            // Include text content and properties that affect rendering
                            sb.Append(text.PlainText).Append('|');
                            sb.Append($"{text.TextHeight:F6}").Append('|');
                            sb.Append(text.DimensionStyleId).Append('|');
                            sb.Append(text.Justification).Append('|');
                            sb.Append(text.HasPropertyOverrides).Append('|');
                            
                            // Include dimension style overrides if present
                            try
                            {
                                // Style details are added only when the text overrides its style.
                                // The style is looked up in RhinoDoc.ActiveDoc, so this part of
                                // the record depends on which document is active.
                                if (text.HasPropertyOverrides)
                                {
                                    var currentDimStyle = RhinoDoc.ActiveDoc?.DimStyles.FindId(text.DimensionStyleId);
                                    if (currentDimStyle != null)
                                    {
                                        var drawingStyle = text.GetDimensionStyle(currentDimStyle);
                                        if (drawingStyle != null)
                                        {
                                            // Font family, bold, italic, scale and height of the
                                            // effective style are recorded; a null font leaves
                                            // those fields empty between the separators.
                                            sb.Append(drawingStyle.Font?.FamilyName).Append('|');
                                            sb.Append(drawingStyle.Font?.Bold).Append('|');
                                            sb.Append(drawingStyle.Font?.Italic).Append('|');
                                            sb.Append($"{drawingStyle.DimensionScale:F6}").Append('|');
                                            sb.Append($"{drawingStyle.TextHeight:F6}");
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // If dimension style access fails, continue with basic text properties
                            }
                            break;

                        // Hatches add their pattern index and scale, so swapping the pattern
                        // inside the same outline changes the signature.
                        case Hatch hatch:
                            // Include hatch pattern and scale
                            sb.Append(hatch.PatternIndex).Append('|');
                            // No trailing '|' here; the shared separator after the switch closes
                            // the section.
                            sb.Append($"{hatch.PatternScale:F6}");
                            break;

                        // Curves add span count and length; the line from the example above adds
                        // 1|10.000000.
                        case Curve curve:
                            // Include more detailed curve properties
                            sb.Append(curve.SpanCount).Append('|');
                            sb.Append($"{curve.GetLength():F6}");
                            break;

                        // Nested block references add the referenced definition id and the
                        // transform text, so a change of placement that keeps the box the same is
                        // still recorded.
                        case InstanceReferenceGeometry instanceRef:
                            // Include instance reference properties
                            sb.Append(instanceRef.ParentIdefId).Append('|');
                            sb.Append(instanceRef.Xform.ToString());
                            break;
                    }
                    // Closes the geometry section for every type, including those the switch does
                    // not match, which contribute only their type and box.
                    sb.Append('|');
                }

                if (attr != null)
                {
                    // The attribute section holds layer index, color source as a number, ARGB
                    // object color, display order and material index. A change of layer or color
                    // alone therefore changes the signature.
                    sb.Append(attr.LayerIndex).Append('|');
                    sb.Append((int)attr.ColorSource).Append('|');
                    sb.Append(attr.ObjectColor.ToArgb()).Append('|');
                    sb.Append(attr.DisplayOrder).Append('|');
                    sb.Append(attr.MaterialIndex);
                }

                // A ';' ends each record. The line example thus reads 4|box|1|10.000000| followed
                // by its five attribute fields and the ';'.
                sb.Append(';');
            }

            // MD5 yields 16 bytes, which Base64 turns into a 24-character string that is stored
            // in, and compared against, the user dictionary.
            using var md5 = MD5.Create();
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// The one-line members from here on forward to same-named extension methods on the user
        /// dictionary, so key names, defaults and parsing are decided there rather than in this
        /// class.
        /// </summary>
        public static Guid GetAssociatedRhinoPageViewId(this InstanceDefinition idef) => idef.UserDictionary.GetAssociatedRhinoPageViewId();
        public static void SetAssociatedRhinoPageViewId(this InstanceDefinition idef, Guid value) => idef.UserDictionary.SetAssociatedRhinoPageViewId(value);

        /// <summary>
        /// The detail view object id read here is what FlexDynamicGeometry uses to find its detail.
        /// </summary>
        public static Guid GetAssociatedDetailViewObjectId(this InstanceDefinition idef) => idef.UserDictionary.GetAssociatedDetailViewObjectId();
        public static void SetAssociatedDetailViewObjectId(this InstanceDefinition idef, Guid value) => idef.UserDictionary.SetAssociatedDetailViewObjectId(value);

        public static bool GetIsDynamic(this InstanceDefinition idef) => idef.UserDictionary.GetIsDynamic();
        public static string GetGeneratedTimestamp(this InstanceDefinition idef) => idef.UserDictionary.GetGeneratedTimestamp();
        public static void SetGeneratedTimestamp(this InstanceDefinition idef, string value) => idef.UserDictionary.SetGeneratedTimestamp(value);
        /// <summary>
        /// This overload stamps the local current time, formatted by ToTimestampString.
        /// </summary>
        public static void SetGeneratedTimestamp(this InstanceDefinition idef) => idef.UserDictionary.SetGeneratedTimestamp(DateTime.Now.ToTimestampString());
        public static Guid GetGeneratedTOCSourcePlaceholderId(this InstanceDefinition idef) => idef.UserDictionary.GetGeneratedTOCSourcePlaceholderId();
        public static void SetGeneratedTOCSourcePlaceholderId(this InstanceDefinition idef, Guid value) => idef.UserDictionary.SetGeneratedTOCSourcePlaceholderId(value);

        public static Guid GetDynamicIdentifier(this InstanceDefinition idef) => idef.UserDictionary.GetDynamicIdentifier();
        public static void SetDynamicIdentifier(this InstanceDefinition idef, Guid value) => idef.UserDictionary.SetDynamicIdentifier(value);

        public static Guid GetSourceTemplateInstanceDefinitionId(this InstanceDefinition idef) => idef.UserDictionary.GetSourceTemplateInstanceDefinitionId();
        public static void SetSourceTemplateInstanceDefinitionId(this InstanceDefinition idef, Guid value) => idef.UserDictionary.SetSourceTemplateInstanceDefinitionId(value);

        public static string GetSourceTemplateFilePath(this InstanceDefinition idef) => idef.UserDictionary.GetSourceTemplateFilePath();
        public static void SetSourceTemplateFilePath(this InstanceDefinition idef, string value) => idef.UserDictionary.SetSourceTemplateFilePath(value);

        internal static TemplateObjectCategory GetTemplateObjectCategory(this InstanceDefinition idef) => idef.UserDictionary.GetTemplateObjectCategory();
        internal static void SetTemplateObjectCategory(this InstanceDefinition idef, TemplateObjectCategory value) => idef.UserDictionary.SetTemplateObjectCategory(value);

        internal static UnitSystem GetTemplateUnitSystem (this InstanceDefinition idef) => idef.UserDictionary.GetTemplateUnitSystem();
        internal static void SetTemplateUnitSystem(this InstanceDefinition idef, UnitSystem value) => idef.UserDictionary.SetTemplateUnitSystem(value);

        internal static (double width, double height) GetPaperSize(this InstanceDefinition idef) => idef.UserDictionary.GetPaperSize();
        internal static void SetPaperSize(this InstanceDefinition idef, double width, double height) => idef.UserDictionary.SetPaperSize(width, height);

        internal static string GetPaperSizeCode(this InstanceDefinition idef) => idef.UserDictionary.GetPaperSizeCode();
        internal static void SetPaperSizeCode(this InstanceDefinition idef, string value) => idef.UserDictionary.SetPaperSizeCode(value);

        internal static Guid GetTitleblockLayerId(this InstanceDefinition idef) => idef.UserDictionary.GetTitleblockLayerId();
        internal static void SetTitleblockLayerId(this InstanceDefinition idef, Guid value) => idef.UserDictionary.SetTitleblockLayerId(value);

        /// <summary>
        /// The scale is stored and read as a double with no range check at this level.
        /// </summary>
        internal static double GetScale(this InstanceDefinition idef) => idef.UserDictionary.GetScale();
        internal static void SetScale(this InstanceDefinition idef, double value) => idef.UserDictionary.SetScale(value);

        internal static Guid GetDefaultLabelInstanceDefinitionId(this InstanceDefinition idef) => idef.UserDictionary.GetDefaultLabelInstanceDefinitionId();
        internal static void SetDefaultLabelInstanceDefinitionId(this InstanceDefinition idef, Guid value) => idef.UserDictionary.SetDefaultLabelInstanceDefinitionId(value);

        internal static Guid GetNorthArrowInstanceDefinitionId(this InstanceDefinition idef) => idef.UserDictionary.GetNorthArrowInstanceDefinitionId();
        internal static void SetNorthArrowInstanceDefinitionId(this InstanceDefinition idef, Guid value) => idef.UserDictionary.SetNorthArrowInstanceDefinitionId(value);

        public static int GetScalebarPlaceholderIndex(this InstanceDefinition idef) => idef.UserDictionary.GetScalebarPlaceholderIndex();
        /// <summary>
        /// The setter takes a uint while the getter returns an int, so a negative index cannot be
        /// written through this setter.
        /// </summary>
        public static void SetScalebarPlaceholderIndex(this InstanceDefinition idef, uint value) => idef.UserDictionary.SetScalebarPlaceholderIndex(value);

        public static ScalebarTargetUnits GetScalebarPlaceholderTargetUnits(this InstanceDefinition idef) => idef.UserDictionary.GetScalebarPlaceholderTargetUnits();
        public static void SetScalebarPlaceholderTargetUnits(this InstanceDefinition idef, ScalebarTargetUnits value) => idef.UserDictionary.SetScalebarPlaceholderTargetUnits(value);

        public static double GetScalebarPlaceholderTargetPaperWidth(this InstanceDefinition idef) => idef.UserDictionary.GetScalebarPlaceholderTargetPaperWidth();
        public static void SetScalebarPlaceholderTargetPaperWidth(this InstanceDefinition idef, double value) => idef.UserDictionary.SetScalebarPlaceholderTargetPaperWidth(value);

        public static int GetScalebarPlaceholderTargetStops(this InstanceDefinition idef) => idef.UserDictionary.GetScalebarPlaceholderTargetStops();
        public static void SetScalebarPlaceholderTargetStops(this InstanceDefinition idef, int value) => idef.UserDictionary.SetScalebarPlaceholderTargetStops(value);

        public static double GetTemplateScalebarPlaceholderTextHeightPt(this InstanceDefinition idef) => idef.UserDictionary.GetTemplateScalebarPlaceholderTextHeightPt(true);
        public static void SetTemplateScalebarPlaceholderTextHeight(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTemplateScalebarPlaceholderTextHeight(value);

        public static double GetTemplateScalebarPlaceholderBarHeight(this InstanceDefinition idef) => idef.UserDictionary.GetTemplateScalebarPlaceholderBarHeight();
        public static void SetTemplateScalebarPlaceholderBarHeight(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTemplateScalebarPlaceholderBarHeight(value);

        public static ScalebarStyle GetTemplateScalebarPlaceholderStyle(this InstanceDefinition idef) => idef.UserDictionary.GetTemplateScalebarPlaceholderStyle();
        public static void SetTemplateScalebarPlaceholderStyle(this InstanceDefinition idef, ScalebarStyle value) => idef.UserDictionary.SetTemplateScalebarPlaceholderStyle(value);
        
        /// <summary>
        /// Copies user strings from the instance definition's archivable dictionary to the user dictionary of its references.
        /// </summary>
        public static void CopyUserDictionaryToInstanceObjectsAttributes(this InstanceDefinition idef, bool replace)
        {
            // Only keys that start with the plug-in namespace followed by a dot are copied,
            // compared without regard to case; other dictionary entries stay on the definition
            // alone.
            var prefix = $"{ObjectStringKeys.NAME_SPACE}.";
            // Passes 1 to GetReferences, where the other methods here pass 0, so the references
            // visited can differ from theirs. Each reference gets every matching key, written as
            // the value's ToString text.
            foreach (var ro in idef.GetReferences(1))
            {
                foreach (var key in idef.UserDictionary.Keys)
                {
                    if (!key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        continue;
                    // An existing string on the reference is overwritten only when replace is
                    // true, while a missing one is always added. For example, with replace false a
                    // key the reference already holds keeps its old value, but keys it lacks are
                    // still filled in.
                    if (ro.Attributes.GetUserString(key) != null)
                    {
                        if (replace)
                            ro.Attributes.SetUserString(key, idef.UserDictionary[key].ToString());
                    }
                    else
                    {
                        ro.Attributes.SetUserString(key, idef.UserDictionary[key].ToString());
                    }
                }
            }
        }

        public static double GetTOCPlaceholderMinTableWidth(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderMinTableWidth();
        public static void SetTOCPlaceholderMinTableWidth(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderMinTableWidth(value);

        public static bool GetTOCPlaceholderIncludeHeaderRow(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderIncludeHeaderRow();
        public static void SetTOCPlaceholderIncludeHeaderRow(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderIncludeHeaderRow(value);

        public static bool GetTOCPlaceholderIncludeTitle(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderIncludeTitle();
        public static void SetTOCPlaceholderIncludeTitle(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderIncludeTitle(value);

        public static bool GetTOCPlaceholderIncludeDescription(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderIncludeDescription();
        public static void SetTOCPlaceholderIncludeDescription(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderIncludeDescription(value);

        public static TableRowUnderline GetTOCPlaceholderUnderlineStyle(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderUnderlineStyle();
        public static void SetTOCPlaceholderUnderlineStyle(this InstanceDefinition idef, TableRowUnderline value) => idef.UserDictionary.SetTOCPlaceholderUnderlineStyle(value);

        public static double GetTOCPlaceholderBaseFontSizePaperUnits(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderBaseFontSizePaperUnits();
        public static void SetTOCPlaceholderBaseFontSizePaperUnits(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderBaseFontSizePaperUnits(value);

        public static bool GetTOCPlaceholderDrawBorder(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderDrawBorder();
        public static void SetTOCPlaceholderDrawBorder(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderDrawBorder(value);

        public static double GetTOCPlaceholderCellPadding(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderCellPadding();
        public static void SetTOCPlaceholderCellPadding(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderCellPadding(value);

        public static double GetTOCPlaceholderChromePadding(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderChromePadding();
        public static void SetTOCPlaceholderChromePadding(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderChromePadding(value);

        public static bool GetTOCPlaceholderForceUpperCase(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderForceUpperCase();
        public static void SetTOCPlaceholderForceUpperCase(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderForceUpperCase(value);

        public static double GetTOCPlaceholderSectionHeightMultiplier(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderSectionHeightMultiplier();
        public static void SetTOCPlaceholderSectionHeightMultiplier(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderSectionHeightMultiplier(value);

        public static string GetTOCPlaceholderSectionFontName(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderSectionFontName();
        public static void SetTOCPlaceholderSectionFontName(this InstanceDefinition idef, string value) => idef.UserDictionary.SetTOCPlaceholderSectionFontName(value);

        public static bool GetTOCPlaceholderSectionBold(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderSectionBold();
        public static void SetTOCPlaceholderSectionBold(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderSectionBold(value);

        public static double GetTOCPlaceholderDataHeightMultiplier(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderDataHeightMultiplier();
        public static void SetTOCPlaceholderDataHeightMultiplier(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderDataHeightMultiplier(value);

        public static string GetTOCPlaceholderDataFontName(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderDataFontName();
        public static void SetTOCPlaceholderDataFontName(this InstanceDefinition idef, string value) => idef.UserDictionary.SetTOCPlaceholderDataFontName(value);

        public static bool GetTOCPlaceholderShowScaleColumn(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderShowScaleColumn();
        public static void SetTOCPlaceholderShowScaleColumn(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderShowScaleColumn(value);

        public static bool GetTOCPlaceholderShowRevisionColumn(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderShowRevisionColumn();
        public static void SetTOCPlaceholderShowRevisionColumn(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderShowRevisionColumn(value);

        public static double GetTOCPlaceholderHeaderHeightMultiplier(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderHeaderHeightMultiplier();
        public static void SetTOCPlaceholderHeaderHeightMultiplier(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderHeaderHeightMultiplier(value);

        public static string GetTOCPlaceholderHeaderFontName(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderHeaderFontName();
        public static void SetTOCPlaceholderHeaderFontName(this InstanceDefinition idef, string value) => idef.UserDictionary.SetTOCPlaceholderHeaderFontName(value);

        public static bool GetTOCPlaceholderHeaderBold(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderHeaderBold();
        public static void SetTOCPlaceholderHeaderBold(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderHeaderBold(value);

        public static double GetTOCPlaceholderTableTitleHeightMultiplier(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderTableTitleHeightMultiplier();
        public static void SetTOCPlaceholderTableTitleHeightMultiplier(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderTableTitleHeightMultiplier(value);

        public static string GetTOCPlaceholderTableTitleFontName(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderTableTitleFontName();
        public static void SetTOCPlaceholderTableTitleFontName(this InstanceDefinition idef, string value) => idef.UserDictionary.SetTOCPlaceholderTableTitleFontName(value);

        public static bool GetTOCPlaceholderTableTitleBold(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderTableTitleBold();
        public static void SetTOCPlaceholderTableTitleBold(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderTableTitleBold(value);

        public static double GetTOCPlaceholderTableDescriptionHeightMultiplier(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderTableDescriptionHeightMultiplier();
        public static void SetTOCPlaceholderTableDescriptionHeightMultiplier(this InstanceDefinition idef, double value) => idef.UserDictionary.SetTOCPlaceholderTableDescriptionHeightMultiplier(value);

        public static string GetTOCPlaceholderTableDescriptionFontName(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderTableDescriptionFontName();
        public static void SetTOCPlaceholderTableDescriptionFontName(this InstanceDefinition idef, string value) => idef.UserDictionary.SetTOCPlaceholderTableDescriptionFontName(value);

        public static bool GetTOCPlaceholderTableDescriptionBold(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderTableDescriptionBold();
        public static void SetTOCPlaceholderTableDescriptionBold(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderTableDescriptionBold(value);

        public static string GetTOCPlaceholderFilter(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderFilter();
        public static void SetTOCPlaceholderFilter(this InstanceDefinition idef, string value) => idef.UserDictionary.SetTOCPlaceholderFilter(value);

        public static bool GetTOCPlaceholderShowSectionRowWhenFiltered(this InstanceDefinition idef) => idef.UserDictionary.GetTOCPlaceholderShowSectionRowWhenFiltered();
        public static void SetTOCPlaceholderShowSectionRowWhenFiltered(this InstanceDefinition idef, bool value) => idef.UserDictionary.SetTOCPlaceholderShowSectionRowWhenFiltered(value);

        public static string GetGeneratedTOCResolvedFilter(this InstanceDefinition idef) => idef.UserDictionary.GetGeneratedTOCResolvedFilter();
        public static void SetGeneratedTOCResolvedFilter(this InstanceDefinition idef, string value) => idef.UserDictionary.SetGeneratedTOCResolvedFilter(value);

        /// <summary>
        /// This method ensures that all references to an InstanceDefinition are updated with values contained in that definitions user dictionary.
        /// </summary>
        internal static void UpdateInstanceObjectStrings(this InstanceDefinition idef, ArchivableDictionary dict)
        {
            if (idef == null) return;
            // Null definitions and definitions flagged IsReference are skipped before any
            // reference is touched.
            if (idef.IsReference) return;

            var references = idef.GetReferences(0);
            foreach (var reference in references)
            {
                // Each reference receives strings built from the dictionary passed in, not from
                // the definition's own UserDictionary; the namespace and '.' separator shape the
                // key names.
                reference.TransposeDictionaryToStrings(dict, ObjectStringKeys.NAME_SPACE, '.', true, true);
            }
        }

        /// <summary>
        /// This method ensures that all references to an InstanceDefinition are updated with values contained in all accessible document managers,
        /// insofar as such values inform the printing of text (typically title blocks).
        /// </summary>
        internal static void TransposeObjectStrings(this InstanceDefinition idef, RhinoPageView rpv)
        {

            if (idef == null) return;
            if (idef.IsReference) return;

            // Null inputs and reference definitions end the call before any settings are read.
            if (rpv == null) return;

            // Project fields come from the plug-in's document settings, while layout fields and
            // revision rows come from the page view and its revision registry.
            var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
            var projData = rpv.GetPageViewUserData();
            // The registry is read once here for the drawn, checked and approved fields and read
            // again for each reference when the revision rows are written.
            var registry = rpv.GetDrawingRevisionRegistry();

            // extract the latest revision data as required
            string dr = string.Empty; string ch = string.Empty; string ap = string.Empty;
            // With an empty registry, the drawn, checked and approved fields are written as empty
            // text. Otherwise entry 0 supplies them, so the registry's order decides which
            // revision counts as latest.
            if (registry.Count > 0)
            {
                dr = registry[0].Drawn;
                ch = registry[0].Checked;
                ap = registry[0].Approved;
            }

            // Every reference gets the same values, so all placed copies of the block carry
            // identical strings after the call.
            var references = idef.GetReferences(0);
            foreach (var reference in references)
            {

                // PROJECT INFORMATION FROM SETTING DOCUMENT (FORMALLY PROJECT MANAGER)

                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_IDENTIFIER, docSettings.GetProjectIdentifier().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_ADDRESS_1, docSettings.GetProjectAddress1().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_ADDRESS_2, docSettings.GetProjectAddress2().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_CUSTOM_1, docSettings.GetCustom1().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_CUSTOM_2, docSettings.GetCustom2().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_CUSTOM_3, docSettings.GetCustom3().ToRhinoAttributeString());

                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_NAME, docSettings.GetProjectName().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_CLIENT, docSettings.GetProjectClient().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_CLIENT_ADDRESS_1, docSettings.GetClientAddress1().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_CLIENT_ADDRESS_2, docSettings.GetClientAddress2().ToRhinoAttributeString());

                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_PACKAGE_STAGE_CODE, docSettings.GetProjectPhaseCode().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_PACKAGE_STAGE_DESCRIPTION, docSettings.GetProjectPhaseDescription().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.PROJECT_PACKAGE_TYPE, docSettings.GetProjectPhaseDescription().ToRhinoAttributeString());

                // LAYOUT INFORMATION FROM DRAWING MANAGER

                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_DRAWN_BY, dr.ToRhinoAttributeString());
                // These three come from registry entry 0 as chosen above, not from the
                // per-reference registry read below.
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_CHECKED_BY, ch.ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_APPROVED_BY, ap.ToRhinoAttributeString());

                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_CUSTOM_1, rpv.GetLayoutCustom1().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_CUSTOM_2, rpv.GetLayoutCustom2().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_CUSTOM_3, rpv.GetLayoutCustom3().ToRhinoAttributeString());

                // Layout number, revision, tally, title and category come from the page view at
                // call time, so they reflect its state when this runs.
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_NUMBER, rpv.GetDrawingIdentifier().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_REVISION, rpv.GetInferredLayoutRevision().ToRhinoAttributeString());
                // The scale string is written as returned, without the ToRhinoAttributeString
                // conversion the other values go through.
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_SCALE, rpv.GenerateLayoutScaleString());
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_TALLY, rpv.GetTallyString().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_TITLE, rpv.GetDrawingTitle().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.LAYOUT_SECTION_TITLE, rpv.GetLayoutCategory().ToRhinoAttributeString());

                // REVISION REGISTER

                var entries = rpv.GetDrawingRevisionRegistry();
                // The settings decide how many revision rows are written. For example, with 3 rows
                // and 1 registry entry, the rr0 keys hold that entry and the rr1 and rr2 keys are
                // set to a single space.
                int rows = docSettings.GetTemplateNumberOfRevisionRowsToTranspose();
                for (var i = 0; i < rows; i++) {
                    if (entries.Count >i) {
                        // Row keys are built from the row index, so row i always maps to registry
                        // entry i and to keys such as telsazo.pack.rr0_revision.
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_revision", entries[i].Revision.ToRhinoAttributeString());
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_drawn", entries[i].Drawn.ToRhinoAttributeString());
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_checked", entries[i].Checked.ToRhinoAttributeString());
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_comment", entries[i].Comment.ToRhinoAttributeString());
                        // Dates use ToShortDateString, so their format follows the current
                        // culture.
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_date", entries[i].Date.ToShortDateString().ToRhinoAttributeString());
                        }
                    else {
                        // Writing a space into unused rows overwrites values left there by a
                        // longer registry, so removed revisions do not remain on the references.
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_revision", " ");
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_drawn", " ");
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_checked", " ");
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_comment", " ");
                        reference.Attributes.SetUserString($"telsazo.pack.rr{i}_date", " ");
                    }
                }

            }
        }

        /// <summary>
        /// This method ensures that all references to an InstanceDefinition are updated with values contained in all accessible document managers,
        /// insofar as such values inform the printing of text (typically detail viewport titles).
        /// </summary>
        internal static void TransposeObjectStrings(this InstanceDefinition idef, DetailViewObject dvo)
        {

            if (idef == null) return;
            if (idef.IsReference) return;

            // A null detail view ends the call before any reference is changed.
            if (dvo == null) return;

            var references = idef.GetReferences(0);
            foreach (var reference in references)
            {
                // Label number, name and type are copied from the detail view onto each reference.
                reference.Attributes.SetUserString(ObjectStringKeys.DETAIL_LABEL_NUMBER, dvo.GetDetailIdentifier().ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.DETAIL_LABEL_NAME, dvo.Name.ToRhinoAttributeString());
                reference.Attributes.SetUserString(ObjectStringKeys.DETAIL_LABEL_TYPE, dvo.GetDetailType().ToRhinoAttributeString());

                // When the detail ignores scale, the localized NTS text is written instead of a
                // scale. Otherwise a null scale string becomes empty text.
                if (dvo.GetIgnoreScale())
                {
                    reference.Attributes.SetUserString(ObjectStringKeys.DETAIL_LABEL_SCALE, Language.Strings.NTS);
                }
                else
                {
                    reference.Attributes.SetUserString(ObjectStringKeys.DETAIL_LABEL_SCALE, dvo.GetDetailScaleString() ?? "");
                }
                
            }
        }

        /// <summary>
        /// Matches a UserText field whose source is "block" and whose key is
        /// telsazo.pack.detail_title, capturing the title text and an optional prompt of at most
        /// one character, plus any whitespace after the field. FlexDynamicGeometry replaces the
        /// whole match with the detail view's name before measuring the text.
        /// </summary>
        private static string TITLE_PATTERN = @"%<UserText\(\s*""block""\s*,\s*""telsazo.pack.detail_title""\s*,\s*""(?<title>[^""]+)""\s*,\s*""(?<prompt>[^""]?)""\)>%\s*";



    }
}
