/*
 * Copies hatch patterns from an opened 3dm archive into a Rhino document's hatch pattern table,
 * reusing any pattern the document already holds under the same name. ImportFromArchive picks
 * archive patterns by an optional name filter, and both it and the index-based lookup pass each
 * chosen name to FindOrCreate, which yields the document table index or -1.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;

namespace TELSAZO.Pack.Extensions
{
    public static class HatchPatternTable_ExtensionMethods
    {
        /// <summary>
        /// A null archive does nothing; a null or blank filter imports every archive pattern, and
        /// any other filter is matched case-insensitively against each pattern name.
        /// </summary>
        internal static void ImportFromArchive(this HatchPatternTable table, File3dm archive, string filter)
        {
            if (archive == null)
            {
                return;
            }

            if (filter == null)
            {
                foreach (HatchPattern pattern in archive.AllHatchPatterns)
                {
                    FindOrCreate(table, archive, pattern.Name);
                }
            }
            else if (filter.Trim().Length == 0)
            {
                foreach (HatchPattern pattern in archive.AllHatchPatterns)
                {
                    FindOrCreate(table, archive, pattern.Name);
                }
            }
            else
            {
                var pattern = filter;
                // A filter without an asterisk is wrapped so it matches anywhere in the name, for
                // example "brick" becomes "*brick*" and matches "Red Brick 2".
                if (!pattern.Contains("*"))
                {
                    pattern = "*" + filter + "*";
                }

                pattern = pattern.ToWildCardPattern();
                foreach (HatchPattern obj in archive.AllHatchPatterns)
                {
                    if (System.Text.RegularExpressions.Regex.Match(obj.Name, pattern,
                        System.Text.RegularExpressions.RegexOptions.Singleline |
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                    {
                        FindOrCreate(table, archive, obj.Name);
                    }
                }
            }
        }

        /// <summary>
        /// The document table is searched before the archive, so an existing pattern is returned
        /// instead of being added again; an empty name or one absent from both gives -1.
        /// </summary>
        public static int FindOrCreate(this HatchPatternTable table, File3dm archive, string name)
        {
            HatchPattern obj = null;

            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }

            // Try to find the pattern in the current doc
            obj = table.FindName(name);
            if (obj != null)
            {
                return obj.Index;
            }

            // Try to find the pattern in the archive
            obj = archive.AllHatchPatterns.FindName(name);
            if (obj == null)
            {
                return -1;
            }

            return table.Add(obj);
        }

        /// <summary>
        /// Only a non-deleted archive pattern whose Index equals cache_index is resolved, by name,
        /// through FindOrCreate.
        /// </summary>
        public static int FindOrCreateByCachedIndex(this HatchPatternTable table, File3dm archive, int cache_index)
        {
            // Spin through the archive and compare the cache index value on each pattern.
            foreach (var pattern in archive.AllHatchPatterns.ToArray())
            {
                if (pattern.Index == cache_index)
                {
                    if (pattern.IsDeleted == false)
                    {
                        return FindOrCreate(table, archive, pattern.Name);
                    }
                }
            }

            return -1;
        }
    }
}
