/*
 * Copies layers from a File3dm into a document's layer table and recreates parent chains, so each
 * imported layer keeps its full path. ImportFromArchive picks the archive layers and
 * FindOrCreateArchiveLayer copies them. FindOrCreate builds a path level by level and falls back
 * to plain layers, bringing linetypes across through the linetype table. Both creators turn redraw
 * off while adding and then restore the previous setting. The named getters resolve layer ids from
 * document settings against the plugin's cached template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.FileIO;
using System.Text.RegularExpressions;
using Rhino.DocObjects;
using Rhino;
using Rhino.DocObjects.Tables;

namespace TELSAZO.Pack.Extensions
{
  internal static class LayerTable_Extensions
  {
    /// <summary>
    ///  Imports layers from a source document.
    /// </summary>
    /// <param name="table">This layer table</param>
    /// <param name="archive">Source file to import layers from</param>
    /// <param name="filter">Filter to match</param>
    internal static void ImportFromArchive(this LayerTable table, File3dm archive, string filter)
    {
      if (archive == null)
        return;

      // A null or blank filter imports every archive layer. Otherwise a filter without "*" is
      // wrapped, so "Walls" becomes "*Walls*", turned into a regex by ToWildCardPattern and
      // matched against each full path ignoring case.
      if (filter == null)
      {
        var layers = archive.AllLayers;
        foreach (var layer in layers)
          _ = table.FindOrCreateArchiveLayer(archive, layer.Id);
      }
      else
      {
        if (filter.Trim().Length == 0)
        {
          var archive_layers = archive.AllLayers;
          foreach (var archive_layer in archive_layers)
            _ = table.FindOrCreateArchiveLayer(archive, archive_layer.Id);
        }
        else
        {
          string pattern = filter;
          if (!pattern.Contains("*"))
            pattern = "*" + filter + "*";

          pattern = pattern.ToWildCardPattern();
          var layers = archive.AllLayers;
          foreach (var layer in layers)
          {
            var match = Regex.Match(layer.FullPath, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
              _ = table.FindOrCreateArchiveLayer(archive, layer.Id);
          }
        }
      }
    }

    /// <summary>
    /// Returns null for an empty id or an id absent from the archive. A document layer with the
    /// same full path is returned as it is, without comparing its properties.
    /// </summary>
    internal static Layer FindOrCreateArchiveLayer(this LayerTable table, File3dm archive, Guid id)
    {
      if (id == Guid.Empty)
        return null;

      var archive_layer = archive.AllLayers.FindId(id);
      if (archive_layer == null)
        return null;

      RhinoDoc doc = table.Document;
      int index = doc.Layers.FindByFullPath(archive_layer.FullPath, int.MinValue);
      if (index != int.MinValue)
        return doc.Layers[index];

      // Collects ancestors through ParentLayerId up to a root, then reverses them so roots are
      // created first. For example, C under B under A gives [C,B,A], then [A,B,C].
      var list = new List<Layer>
      {
        archive_layer
      };
      while (list.Last().ParentLayerId != Guid.Empty)
      {
        var archive_parent_layer = archive.AllLayers.FindId(list.Last().ParentLayerId);
        list.Add(archive_parent_layer);
      }

      list.Reverse();
      Layer parent_layer = null;
      bool redraw_enabled = doc.Views.RedrawEnabled;
      doc.Views.RedrawEnabled = false;
      // An existing level becomes the parent for the next one; a missing level is added and put
      // under the previous one. The loop ends on the deepest layer, the one requested.
      foreach (var layer in list)
      {
        index = doc.Layers.FindByFullPath(layer.FullPath, int.MinValue);
        if (index != int.MinValue)
        {
          parent_layer = doc.Layers[index];
        }
        else
        {
          Layer new_layer = doc.Layers[doc.Layers.Add(layer)];
          if (parent_layer != null)
            new_layer.ParentLayerId = parent_layer.Id;
          parent_layer = new_layer;
        }
      }

      doc.Views.RedrawEnabled = redraw_enabled;
      return parent_layer;
    }

    /// <summary>
    /// Returns the existing layer when found. Otherwise parent names are peeled off repeatedly, so
    /// "A::B::C" gives ["A::B::C","A::B","A"], which is reversed to create from the root down. Only
    /// the ancestor chain uses the trimmed path.
    /// </summary>
    internal static Layer FindOrCreate(this LayerTable table, File3dm archive, string full_path)
    {
      RhinoDoc doc = table.Document;

      int index = table.FindByFullPath(full_path, -1);
      if (index != -1)
        return table[index];

      Layer[] archive_layers = new Layer[0];

      if (archive != null)
        archive_layers = archive.AllLayers.ToArray();

      var layer_paths = new List<string>();
      string ancestor_path = full_path.Trim();
      layer_paths.Add(ancestor_path);
      do
      {
        ancestor_path = Layer.GetParentName(ancestor_path);
        if (!string.IsNullOrEmpty(ancestor_path))
          layer_paths.Add(ancestor_path);
      }
      while (!string.IsNullOrEmpty(ancestor_path));
      layer_paths.Reverse();
      bool redraw_enabled = table.Document.Views.RedrawEnabled;
      table.Document.Views.RedrawEnabled = false;
      Layer parentLayer = null;
      Layer layer = null;
      foreach (string path in layer_paths)
      {
        layer = null;
        string leaf_name = Layer.GetLeafName(path);
        string parent_name = Layer.GetParentName(path);
        int idx = table.FindByFullPath(path, -1);
        if (idx == -1)
        {
          if (archive_layers != null && archive_layers.Length != 0)
          {
            foreach (Layer archive_layer in archive_layers)
            {
              // The archive layer's full path must match exactly, since == on strings is
              // case-sensitive. With no match, the level is made as a plain layer holding only its
              // leaf name.
              if (archive_layer.FullPath == path)
              {
                layer = table[table.Add(archive_layer)];
                // The archive's linetype index means nothing in the document, so the linetype is
                // found or imported by name and the document's index is assigned.
                if (archive_layer.LinetypeIndex != -1)
                {
                  Linetype linetype = doc.Linetypes.FindOrCreate(archive, archive.AllLinetypes.FindIndex(archive_layer.LinetypeIndex).Name);
                  if (linetype != null)
                    layer.LinetypeIndex = linetype.Index;
                }
              }
            }
          }

          if (layer == null)
          {
            Layer new_layer = new Layer();
            new_layer.Name = leaf_name;
            layer = table[table.Add(new_layer)];
          }

          // Only newly created layers are reparented; existing layers keep their own parent.
          if (parentLayer != null)
            layer.ParentLayerId = parentLayer.Id;
        }
        else
        {
          layer = table[idx];
        }

        parentLayer = layer;
      }

      table.Document.Views.RedrawEnabled = redraw_enabled;

      return layer;
    }

    public static Layer GetTitleBlockLayer(this LayerTable layer_table)
    {
      var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
      return layer_table.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, docSettings.GetTitleblockLayerId());
    }

    public static Layer GetKeyplanLabelLayer(this LayerTable layer_table)
    {
      var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
      return layer_table.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, docSettings.GetKeyplanLabelLayerId());
    }

    public static Layer GetKeyplanOutlineLayer(this LayerTable layer_table)
    {
      var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
      return layer_table.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, docSettings.GetKeyplanOutlineLayerId());
    }

    public static Layer GetKeyplanMatchlineLayer(this LayerTable layer_table)
    {
      var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
      return layer_table.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, docSettings.GetKeyplanMatchlineLayerId());
    }

    public static Layer GetDetailLayer(this LayerTable layer_table)
    {
      var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
      return layer_table.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, docSettings.GetDetailLayerId());
    }

    public static Layer GetTOCTextLayer(this LayerTable layer_table)
    {
      var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
      return layer_table.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, docSettings.GetTOCTextLayerId());
    }

    public static Layer GetTOCBorderLayer(this LayerTable layer_table)
    {
      var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
      return layer_table.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, docSettings.GetTOCBorderLayerId());
    }

    public static Layer GetTOCUnderlineLayer(this LayerTable layer_table)
    {
      var docSettings = ValreLixPlugIn.Instance.DocumentSettings;
      return layer_table.FindOrCreateArchiveLayer(ValreLixPlugIn.Instance.TemplateFileCache, docSettings.GetTOCUnderlineLayerId());
    }
  }
}
