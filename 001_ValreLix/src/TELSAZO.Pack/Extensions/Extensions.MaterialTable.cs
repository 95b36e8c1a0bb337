/*
 * Copies materials from an opened 3dm archive into the document's material table, either every
 * material or only those whose names match a wildcard filter. ImportFromArchive walks the
 * archive's materials and hands each id to FindOrCreate. FindOrCreate returns the document
 * material with that id if there is one, and otherwise adds a copy from the archive. Because the
 * lookup is by id, importing the same archive twice does not duplicate materials.
 */
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using System;
using System.Text.RegularExpressions;

namespace TELSAZO.Pack.Extensions
{
    public static class MaterialTable_ExtensionMethods
    {
        /// <summary>
        /// A null archive imports nothing. A null or blank filter imports every material; any other
        /// filter imports only materials whose names match it, ignoring case.
        /// </summary>
        internal static void ImportFromArchive(this MaterialTable table, File3dm archive, string filter)
        {
            if (archive == null)
            {
                return;
            }

            if (filter == null)
            {
                foreach (Rhino.DocObjects.Material material in archive.AllMaterials)
                {
                    table.FindOrCreate(archive, material.Id);
                }
            }
            else if (filter.Trim().Length == 0)
            {
                foreach (Rhino.DocObjects.Material material in archive.AllMaterials)
                {
                    table.FindOrCreate(archive, material.Id);
                }
            }
            else
            {
                string pattern = filter;
                // A filter with no asterisk is wrapped in asterisks before ToWildCardPattern turns
                // it into the regex used below, so "Steel" becomes "*Steel*". A filter that
                // already contains an asterisk is kept as typed.
                if (!pattern.Contains('*'))
                {
                    pattern = "*" + filter + "*";
                }
                pattern = pattern.ToWildCardPattern();

                foreach (Rhino.DocObjects.Material material in archive.AllMaterials)
                {
                    if (Regex.Match(material.Name, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline).Success)
                    {
                        table.FindOrCreate(archive, material.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an empty id, for a null archive, or when neither the document table nor
        /// the archive has a material with this id.
        /// </summary>
        public static Rhino.DocObjects.Material FindOrCreate(this MaterialTable table, File3dm archive, Guid material_id)
        {
            if (material_id == Guid.Empty)
            {
                return null;
            }

            // Deleted table entries are ignored here, so an id that belongs only to a deleted
            // material falls through to the archive and is added again.
            int index = table.Find(material_id, ignoreDeletedItems: true);

            if (index != -1)
            {
                return table[index];
            }

            if (archive == null)
            {
                return null;
            }

            Rhino.DocObjects.Material source = archive.AllMaterials.FindId(material_id);
            if (source == null)
            {
                return null;
            }

            index = table.Add(source, false);
            return table[index];
        }
    }
}
