/*
 * Instance definition table helpers that tie document blocks to template archive definitions, page
 * views and table-of-contents placeholders. Each lookup scans the full list of definitions and
 * matches on values stored in each definition's user data, such as the source template id, the
 * placeholder id and filter, or the detail view id. Creation helpers add a definition whose only
 * geometry is a text dot showing its name, choose an unused name when the preferred one is taken,
 * and store the tag that later lookups depend on. ImportFromArchive then replaces that placeholder
 * geometry with the archive's own geometry.
 */
using TELSAZO.Common.RhinoTables;
using TELSAZO.Pack.Language;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects.Tables;

namespace TELSAZO.Pack.Extensions
{
    internal static class InstanceDefinitionTable_Extensions
    {
        /// <summary>
        /// Returns null when the id is absent from the archive. Otherwise it reuses the document
        /// definition already mapped to this template, or creates one on first import. In both
        /// cases the geometry is refreshed from the archive, so repeated imports update one
        /// definition instead of adding copies.
        /// </summary>
        public static InstanceDefinition ImportFromArchive(this InstanceDefinitionTable table,
               File3dm archive,
               Guid id,
               bool overwrite)
        {
            RhinoDoc doc = table.Document;
            ArchivableDictionary documentSettings = ValreLixPlugIn.Instance.DocumentSettings;
            InstanceDefinitionGeometry archiveDefinition = archive.AllInstanceDefinitions.FindId(id);

            if (archiveDefinition == null)
                return null;


            InstanceDefinition archiveDefinitionMapping = table.FindBySourceTemplateInstanceDefinitionId(archiveDefinition.Id);

            // Check if a definition is already associated
            if (archiveDefinitionMapping == null)
            {
                // Not found, so generate a new instance.
                string name = archiveDefinition.Name;

                // Apply the prefix if we need to.
                name = name.ApplyAlphaPrefix(documentSettings.GetInstanceDefinitionNamePrefix(), '_');

                if (table.Find(name) != null)
                    name = table.GetUnusedInstanceDefinitionName(name);

                // The text dot only holds the slot until ReplaceGeometryFromArchive, below, writes
                // the real geometry.
                archiveDefinitionMapping = table[table.Add(name, Strings.GeneratedObjectWarning, Point3d.Origin, new GeometryBase[]{ new TextDot(name, Point3d.Origin) })];

                // Copy user data
                archiveDefinitionMapping.UserDictionary.AddContentsFrom(
                    archiveDefinition.UserDictionary
                );

                // Recording the source template id lets the next import find this definition
                // through FindBySourceTemplateInstanceDefinitionId.
                archiveDefinitionMapping.SetSourceTemplateInstanceDefinitionId(archiveDefinition.Id);
            }


            // Check the mapping again
            if (archiveDefinitionMapping == null)
                return null;

            // Handle updating an existing instance definition
            archiveDefinitionMapping.ReplaceGeometryFromArchive(doc, archive, archiveDefinition.Id);

            // Return the definition.
            return archiveDefinitionMapping;
        }

        /// <summary>
        /// Renames each non-reference definition linked to a page view so it matches that view's
        /// title block name.
        /// </summary>
        public static void SynchroniseTemplateObjectInstanceDefinitionNames(this InstanceDefinitionTable table)
        {
            RhinoDoc doc = table.Document;

            // Two passes are needed because a name held by one definition may be freed when that
            // definition is renamed later in the first pass. The second pass then lets the earlier
            // definition claim the exact name instead of a variant.
            for (int pass = 0; pass < 2; pass++) // 2 Passes
            {
                foreach (InstanceDefinition definition in table.GetList(true))
                {
                    if (definition.IsReference)
                        continue;

                    Guid viewId = definition.GetAssociatedRhinoPageViewId();

                    if (viewId == Guid.Empty)
                        continue;

                    RhinoView view = doc.Views.Find(viewId);

                    // Only main page viewports are handled; missing views and model views are
                    // skipped.
                    if (view == null || view.MainViewport.ViewportType != ViewportType.PageViewMainViewport)
                        continue;

                    RhinoPageView pageView = (RhinoPageView)view;
                    string tbiName = pageView.GetTitleBlockInstanceDefinitionName();

                    // Definitions whose name already matches are left alone, so a second pass does
                    // not churn names that are already settled.
                    if (definition.Name != pageView.GetTitleBlockInstanceDefinitionName())
                    {
                        // Try to just rename the block
                        if (doc.InstanceDefinitions.Find(tbiName) == null)
                        {
                            // We can just rename it
                            doc.InstanceDefinitions.Modify(definition, tbiName, Strings.GeneratedObjectWarning, true);
                            continue;
                        }

                        // The preferred name is held by another definition, so this one takes an
                        // unused variant for now.
                        doc.InstanceDefinitions.Modify(definition, doc.InstanceDefinitions.GetUnusedInstanceDefinitionName(tbiName), Strings.GeneratedObjectWarning, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the definition whose id is stored in the document settings. If that id resolves
        /// to nothing, it creates a prefixed "TOC" placeholder and stores the new id, so later
        /// calls find it.
        /// </summary>
        public static InstanceDefinition GetTableOfContentsLocal(this InstanceDefinitionTable table)
        {
            ArchivableDictionary documentSettings = ValreLixPlugIn.Instance.DocumentSettings;
            Guid tableId = documentSettings.GetLayoutIndexTableLocalId();
            InstanceDefinition idef = table.FindId(tableId);

            if (idef != null)
                return idef;

            string name = "TOC".ApplyDefaultPrefix();

            if (table.Document.InstanceDefinitions.Find(name) != null)
                name = table.Document.InstanceDefinitions.GetUnusedInstanceDefinitionName(name);

            int addedIndex = table.Document.InstanceDefinitions.Add(name, Strings.GeneratedObjectWarning, Plane.WorldXY.Origin, new List<GeometryBase>() { new TextDot(name, Point3d.Origin) });
            idef = table.Document.InstanceDefinitions[addedIndex];
            documentSettings.SetLayoutIndexTableLocalId(idef.Id);
            return idef;
        }

        /// <summary>
        /// A cached table of contents is identified by the pair of placeholder id and filter, with
        /// the filter compared case-insensitively. For example, filters "A" and "a" share one
        /// definition.
        /// </summary>
        public static InstanceDefinition GetOrCreateTOCForPlaceholder(this InstanceDefinitionTable table, Guid archivePlaceholderIdefId, string placeholderName, string resolvedFilter = "")
        {
            // A null filter is treated as empty so that it matches the empty filter stored on
            // unfiltered definitions.
            resolvedFilter = resolvedFilter ?? string.Empty;
            // Check if we need to place, because table is up to date, we can simply check the list.
            foreach (InstanceDefinition idef in table.GetList(true))
            {
                if (idef.GetGeneratedTOCSourcePlaceholderId() == archivePlaceholderIdefId && string.Equals(idef.GetGeneratedTOCResolvedFilter(), resolvedFilter, StringComparison.OrdinalIgnoreCase))
                    return idef; // found
            }

            // Trim removes the trailing space when the placeholder name is empty. For example,
            // "Sheets" with filter "A" becomes "TOC Sheets (A)" before the default prefix is
            // applied.
            string name = string.IsNullOrEmpty(resolvedFilter) ? ("TOC " + placeholderName).Trim().ApplyDefaultPrefix() : ($"TOC {placeholderName} ({resolvedFilter})".Trim()).ApplyDefaultPrefix();

            if (table.Find(name) != null)
                name = table.GetUnusedInstanceDefinitionName(name);

            int addedIndex = table.Document.InstanceDefinitions.Add(name, Strings.GeneratedObjectWarning, Plane.WorldXY.Origin, new List<GeometryBase>() { new TextDot(name, Point3d.Origin) });
            InstanceDefinition result = table.Document.InstanceDefinitions[addedIndex];
            // Both tags are written so that the loop above recognises this definition on the next
            // call.
            result.SetGeneratedTOCSourcePlaceholderId(archivePlaceholderIdefId);
            result.SetGeneratedTOCResolvedFilter(resolvedFilter);
            return result;
        }

        /// <summary>
        /// Yields lazily, so the table is read only as the caller enumerates.
        /// </summary>
        public static IEnumerable<InstanceDefinition> GetAllGeneratedTOCs(this InstanceDefinitionTable table)
        {
            foreach (InstanceDefinition idef in table.GetList(true))
            {
                if (idef.GetGeneratedTOCSourcePlaceholderId() != Guid.Empty)
                    yield return idef;
            }
        }

        /// <summary>
        /// Returns the first match in table order, or null if none matches.
        /// </summary>
        public static InstanceDefinition FindBySourceTemplateInstanceDefinitionId(this InstanceDefinitionTable table, Guid id)
        {
            foreach (InstanceDefinition instanceDefinition in table.GetList(true))
            {
                if (instanceDefinition.GetSourceTemplateInstanceDefinitionId() == id)
                    return instanceDefinition;
            }

            return null;
        }

        public static InstanceDefinition FindByAssociatedDetailViewObject(this InstanceDefinitionTable table, Guid id)
        {
            foreach (InstanceDefinition instanceDefinition in table.GetList(true))
            {
                if (instanceDefinition.GetAssociatedDetailViewObjectId() == id)
                    return instanceDefinition;
            }

            return null;
        }

        /// <summary>
        /// Results are sorted by name. Because the set's comparer treats equal names as the same
        /// item, definitions sharing a name collapse to one entry.
        /// </summary>
        public static InstanceDefinition[] FindTemplateObjectCategory(this InstanceDefinitionTable table, TELSAZO.Core.Domain.Enums.TemplateObjectCategory category)
        {
            List<InstanceDefinition> defs = new List<InstanceDefinition>();
            foreach (InstanceDefinition instance in table.GetList(true))
            {
                if (instance.UserDictionary.GetTemplateObjectCategory() == category)
                    defs.Add(instance);
            }

            return new SortedSet<InstanceDefinition>(defs, new InstanceDefinitionComparer()).ToArray();
        }

        /// <summary>
        /// Returns the name unchanged when it is free; otherwise returns the table's unused variant
        /// of it.
        /// </summary>
        public static string GenerateUniqueName(this InstanceDefinitionTable table, string name)
        {
            if (table.Find(name) == null)
                return name;

            return table.GetUnusedInstanceDefinitionName(name);
        }
    }

    /// <summary>
    /// Orders definitions by Name using string.CompareTo, which is a culture-sensitive comparison.
    /// </summary>
    public class InstanceDefinitionComparer : IComparer<InstanceDefinition>
    {
        public int Compare(InstanceDefinition x, InstanceDefinition y)
        {
            return x.Name.CompareTo(y.Name);
        }
    }
}
