using TELSAZO.Pack.Data;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using System;
using System.Linq;

namespace TELSAZO.Pack.Extensions
{
    public static class DimStyleTable_ExtensionMethods
    {
        public static DimensionStyle GetReportDimensionStyle(this DimStyleTable table, File3dm archive)
        {
            return table.FindOrCreate(archive,
                ValreLixPlugIn.Instance.DocumentSettings.GetReportAnnotationStyleId()
                );
        }

        internal static void ImportFromArchive(this Rhino.DocObjects.Tables.DimStyleTable table, File3dm archive, string filter)
        {
            // A null archive imports nothing.
            if (archive == null) { return; }

            // A null or blank filter imports every dimension style in the archive.
            if (filter == null)
            {
                foreach (DimensionStyle d in archive.AllDimStyles)
                {
                    table.FindOrCreate(archive, d.Name);
                }
            }
            else if (filter.Trim().Length == 0)
            {
                foreach (DimensionStyle d in archive.AllDimStyles)
                {
                    table.FindOrCreate(archive, d.Name);
                }
            }
            else
            {
                string expression = filter;
                // A filter without '*' becomes a substring match, so "abc" turns into "*abc*"
                // before conversion to a regex.
                if (!expression.Contains("*"))
                {
                    expression = "*" + filter + "*";
                }
                expression = expression.ToWildCardPattern();

                foreach (DimensionStyle d in archive.AllDimStyles)
                {
                    // Matching ignores case.
                    if (System.Text.RegularExpressions.Regex.Match(
                        d.Name,
                        expression,
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline).Success)
                    {
                        table.FindOrCreate(archive, d.Name);
                    }
                }
            }
        }

        public static DimensionStyle FindOrCreate(this Rhino.DocObjects.Tables.DimStyleTable table, File3dm archive, Guid archive_style_id)
        {
            DimensionStyle result = null;
            string name = SettingDefaults.REPORT_ANNOTATION_STYLE_NAME;

            // An empty id yields null. An id not found in the archive falls back to the default
            // report style name.
            if (archive_style_id == Guid.Empty) { return null; }

            DimensionStyle style = archive.AllDimStyles.FindId(archive_style_id);
            if (style != null) name = style.Name;

            // A document style with the same name wins, so the archive definition is not copied
            // over it.
            result = table.FindName(name);
            if (result != null)
            {
                return result;
            }

            if (style != null)
            {
                // Copies the archive style's settings into the document as a non-reference style.
                return table[table.Add(style, false)];
            }

            // Without an archive match, a style with default settings is created under that name.
            return table[table.Add(name)];
        }

        public static DimensionStyle FindOrCreate(this Rhino.DocObjects.Tables.DimStyleTable table, File3dm archive, string name)
        {
            DimensionStyle result = null;

            if (String.IsNullOrEmpty(name))
            {
                return null;
            }

            result = table.FindName(name);
            if (result != null)
            {
                return result;
            }

            foreach (var a in archive.AllDimStyles.ToArray())
            {
                // Name comparison here is exact and case-sensitive, and deleted archive styles are
                // skipped.
                if ((a.Name == name) && (!a.IsDeleted))
                {
                    return table[table.Add(a, false)];
                }
            }

            return table[table.Add(name)];
        }
    }
}
