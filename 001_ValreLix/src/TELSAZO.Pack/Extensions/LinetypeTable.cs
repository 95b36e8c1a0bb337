/*
 * Imports linetypes by name from a File3dm into the document's linetype table. Selection follows
 * the layer rule: a null or blank filter takes every linetype, and otherwise names are matched to
 * a wildcard pattern ignoring case. FindOrCreate reuses a linetype already in the document or adds
 * a copy of the archive one.
 */
using System;
using Rhino.FileIO;
using Rhino.DocObjects.Tables;
using System.Text.RegularExpressions;
using Rhino.DocObjects;

namespace TELSAZO.Pack.Extensions
{
  public static class LinetypeTable_ExtensionMethods
  {
    /// <summary>
    ///  Imports linetypes from a source document.
    /// </summary>
    /// <param name="table">This linetype table</param>
    /// <param name="archive">Source file to import linetypes from</param>
    /// <param name="filter">Filter to match</param>
    internal static void ImportFromArchive(this LinetypeTable table, File3dm archive, string filter)
    {
      if (archive == null)
        return;

      if (filter == null)
      {
        var items = archive.AllLinetypes;
        foreach (var item in items)
          FindOrCreate(table, archive, item.Name);
      }
      else
      {
        if (filter.Trim().Length == 0)
        {
          var items = archive.AllLinetypes;
          foreach (var item in items)
            FindOrCreate(table, archive, item.Name);
        }
        else
        {
          // A filter without "*" is wrapped on both sides, so "Dash" matches any name that
          // contains it.
          string pattern = filter;
          if (!pattern.Contains("*"))
            pattern = "*" + filter + "*";

          pattern = pattern.ToWildCardPattern();
          var items = archive.AllLinetypes;
          foreach (var item in items)
          {
            var match = Regex.Match(item.Name, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
              FindOrCreate(table, archive, item.Name);
          }
        }
      }
    }

    /// <summary>
    /// Returns null for an empty name or a name the archive lacks. A document linetype is reused
    /// only when its Name equals the request exactly with ordinal comparison. Otherwise the archive
    /// copy is added, and the new table entry is returned.
    /// </summary>
    public static Linetype FindOrCreate(this LinetypeTable table, File3dm archive, string name)
    {
      Linetype linetype = null;
      if (string.IsNullOrEmpty(name))
        return null;

      linetype = table.FindName(name);
      if (linetype != null && linetype.Name == name)
        return linetype;

      var archive_linetype = archive.AllLinetypes.FindName(name);
      if (archive_linetype == null)
        return null;

      return table[table.Add(archive_linetype)];
    }
  }
}
