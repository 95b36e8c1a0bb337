/*
 * Rebuilds a placeholder block definition's geometry as a rendered table. Placeholder settings are
 * read from the definition, and lengths stored in millimetres are scaled to page units. Rows come
 * from TOCBuilder and can be narrowed by a resolved filter. Text roles are mapped to font styles
 * and graphic roles to layers taken from the template. The rendered geometry replaces the
 * definition only when its signature differs from the one stored in the definition's user
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Common.RhinoTables.Runtime;
using TELSAZO.Common.RhinoTables.Graphics;
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.RhinoTables;
using TELSAZO.Pack.RhinoTables.Adapters;
using TELSAZO.Pack.RhinoTables.Builders;

namespace TELSAZO.Pack.Extensions
{

  public static class InstanceDefinitionTOC
  {
    /// <summary>
    /// Returns without change when idef or doc is null, and logs and returns when the template
    /// cache is missing. The template serves below as the archive for layers and the report
    /// dimension style. A successful replacement sets the plugin's GeometryModifiedThisIdlePass
    /// flag.
    /// </summary>
    internal static void ReplaceGeometryTOC(this InstanceDefinition idef, RhinoDoc doc, DrawingIdentificationMode mode)
    {
      if (idef == null || doc == null) return;

      var templateDoc = ValreLixPlugIn.Instance.TemplateFileCache;
      if (templateDoc == null)
      {
        RhinoApp.WriteLine("Error: Template cache not available for TOC generation.");
        return;
      }

      RhinoTableSpec spec = TOCBuilder.BuildDefaultSpec(doc.PageUnitSystem,
        idef.GetTOCPlaceholderShowScaleColumn (),
        idef.GetTOCPlaceholderShowRevisionColumn ());

      // RhinoMath.UnitScale gives the factor that turns millimetres into page units. For example,
      // with inch page units it is 1/25.4, so a 10 mm cell padding becomes about 0.394.
      double toGeneratedTableUnits = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.PageUnitSystem);
      spec.MinTableWidth = idef.GetTOCPlaceholderMinTableWidth () * toGeneratedTableUnits;
      spec.IncludeHeaderRow = idef.GetTOCPlaceholderIncludeHeaderRow ();
      spec.UnderlineStyle = idef.GetTOCPlaceholderUnderlineStyle ();
      spec.BaseFontSizePaperUnits = idef.GetTOCPlaceholderBaseFontSizePaperUnits () * toGeneratedTableUnits;
      spec.DrawBorder = idef.GetTOCPlaceholderDrawBorder ();
      spec.IncludeTitle = idef.GetTOCPlaceholderIncludeTitle ();
      spec.IncludeDescription = idef.GetTOCPlaceholderIncludeDescription ();
      spec.CellPadding = new CellPadding (idef.GetTOCPlaceholderCellPadding () * toGeneratedTableUnits);
      spec.ChromePadding = new CellPadding (idef.GetTOCPlaceholderChromePadding () * toGeneratedTableUnits);
      spec.ForceUpperCase = idef.GetTOCPlaceholderForceUpperCase ();

      string filter = idef.GetGeneratedTOCResolvedFilter ();
      bool showSectionRow = idef.GetTOCPlaceholderShowSectionRowWhenFiltered ();

      // A non-empty filter renames the table to the matching category's display name. With no
      // match, or no filter, the name set by BuildDefaultSpec stays.
      if (!string.IsNullOrEmpty (filter))
      {
        var documentSettings = ValreLixPlugIn.Instance.DocumentSettings;
        KeyValuePair<string, string>[] categories = documentSettings.GetDrawingCategories();
        string categoryDisplayName = TOCBuilder.GetCategoryDisplayNameForKey (filter, categories);
        if (!string.IsNullOrEmpty(categoryDisplayName))
          spec.TableName = categoryDisplayName;
      }

      // The same filter and section-row flag given to the spec also drive row building, so the
      // title and the rows agree.
      List<TableRow> rows = TOCBuilder.BuildRows(spec, doc, filter, showSectionRow);

      // An empty font name is stored as null, not as an empty string. The Data role sets no Bold,
      // so it keeps TextStyleSpec's default.
      var textStyles = new Dictionary<RhinoTableRuntimeContext.TableTextRole, TextStyleSpec>
      {
        [RhinoTableRuntimeContext.TableTextRole.Header] = new TextStyleSpec
        {
          HeightMultiplier = idef.GetTOCPlaceholderHeaderHeightMultiplier(),
          Bold = idef.GetTOCPlaceholderHeaderBold(),
          FontName = string.IsNullOrEmpty(idef.GetTOCPlaceholderHeaderFontName()) ? null : idef.GetTOCPlaceholderHeaderFontName()
        },
        [RhinoTableRuntimeContext.TableTextRole.Section] = new TextStyleSpec
        {
          HeightMultiplier = idef.GetTOCPlaceholderSectionHeightMultiplier(),
          Bold = idef.GetTOCPlaceholderSectionBold(),
          FontName = string.IsNullOrEmpty(idef.GetTOCPlaceholderSectionFontName()) ? null : idef.GetTOCPlaceholderSectionFontName()
        },
        [RhinoTableRuntimeContext.TableTextRole.Data] = new TextStyleSpec
        {
          HeightMultiplier = idef.GetTOCPlaceholderDataHeightMultiplier(),
          FontName = string.IsNullOrEmpty(idef.GetTOCPlaceholderDataFontName()) ? null : idef.GetTOCPlaceholderDataFontName()
        },
        [RhinoTableRuntimeContext.TableTextRole.TableTitle] = new TextStyleSpec
        {
          HeightMultiplier = idef.GetTOCPlaceholderTableTitleHeightMultiplier(),
          Bold = idef.GetTOCPlaceholderTableTitleBold(),
          FontName = string.IsNullOrEmpty(idef.GetTOCPlaceholderTableTitleFontName()) ? null : idef.GetTOCPlaceholderTableTitleFontName()
        },
        [RhinoTableRuntimeContext.TableTextRole.TableDescription] = new TextStyleSpec
        {
          HeightMultiplier = idef.GetTOCPlaceholderTableDescriptionHeightMultiplier(),
          Bold = idef.GetTOCPlaceholderTableDescriptionBold(),
          FontName = string.IsNullOrEmpty(idef.GetTOCPlaceholderTableDescriptionFontName()) ? null : idef.GetTOCPlaceholderTableDescriptionFontName()
        }
      };

      // After the warning, the document's current dimension style is used, so reportDimStyle is
      // not null when its Name is passed to the runtime.
      DimensionStyle reportDimStyle = doc.DimStyles.GetReportDimensionStyle(templateDoc);
      if (reportDimStyle == null)
      {
        RhinoApp.WriteLine (Language.Strings.ReportStyleMissingWarning);
        reportDimStyle = doc.DimStyles.Current;
      }

      var imageAssetResolver = new DefaultImageAssetResolver();
      var graphicStyleResolver = new DefaultGraphicStyleResolver();
      var attributesProvider = new PackRhinoTableAttributesResolver(doc, null);
      // Of the three path delegates, only the third yields a value: the document path.
      var assetPathResolver = new AssetPathResolver(
        () => null,
        () => null,
        () => doc?.Path);
      var tableAssetWorkspace = new ProjectAssetWorkspace (string.Empty);

      // Each getter may copy the layer, with its parent chain, from the template. A
      // null-conditional gives a null path when the configured id is empty or is not in the
      // template.
      string borderLayerPath = doc.Layers.GetTOCBorderLayer()?.FullPath;
      string textLayerPath = doc.Layers.GetTOCTextLayer()?.FullPath;
      string underlineLayerPath = doc.Layers.GetTOCUnderlineLayer()?.FullPath;

      // Indexer initializers assign in order, so the later RowDivider and CellDivider entries
      // overwrite the earlier ones. Both dividers therefore land on the border layer, while
      // HeaderDivider stays on the text layer.
      var layerOptions = new RhinoTableLayerOptions
      {
        Archive = templateDoc,
        RootLayerPath = string.Empty,
        RoleLayerPaths = new Dictionary<RhinoTableGraphicRole, string>
        {
          [RhinoTableGraphicRole.Header] = textLayerPath,
          [RhinoTableGraphicRole.ColumnHeadingText] = textLayerPath,
          [RhinoTableGraphicRole.RowCellText] = textLayerPath,
          [RhinoTableGraphicRole.HeaderDivider] = textLayerPath,
          [RhinoTableGraphicRole.RowDivider] = textLayerPath,
          [RhinoTableGraphicRole.CellDivider] = textLayerPath,
          [RhinoTableGraphicRole.Underline] = underlineLayerPath,
          [RhinoTableGraphicRole.OutsideBorder] = borderLayerPath,
          [RhinoTableGraphicRole.InsideBorder] = borderLayerPath,
          [RhinoTableGraphicRole.RowDivider] = borderLayerPath,
          [RhinoTableGraphicRole.CellDivider] = borderLayerPath,
          [RhinoTableGraphicRole.Title] = borderLayerPath
        }
      };

      RhinoTableRuntimeContext runtime = RhinoTableRuntimeContextFactory.Create(
        doc,
        spec,
        graphicStyleResolver,
        imageAssetResolver,
        templateDoc,
        tableAssetWorkspace,
        advancedOptions: null,
        dimensionStyleOverrides: null,
        textStyleOverrides: textStyles,
        targetScaleForPresets: null,
        dimensionStyleName: reportDimStyle.Name,
        externalAttributesProvider: attributesProvider,
        layerOptions: layerOptions);

      RhinoTableRenderResult renderResult = RhinoTable.Render(spec, rows, runtime);
      // Any attribute with DisplayOrder 0 is raised to 1 before the signature is computed, so the
      // signature covers the adjusted values.
      for (int i = 0; i < renderResult.Attributes.Count; i++)
      {
        if (renderResult.Attributes[i].DisplayOrder == 0)
          renderResult.Attributes[i].DisplayOrder = 1;
      }

      string newSignature = TELSAZO.Pack.Extensions.InstanceDefinition_Extensions.ComputeGeometrySignature(renderResult.Geometry, renderResult.Attributes);
      // An equal stored signature means identical output, so the definition is left untouched and
      // the idle-pass flag is not set.
      if (idef.UserDictionary.TryGetString(ObjectStringKeys.GENERATED_GEOMETRY_SIGNATURE, out string currentSignature) &&
          currentSignature == newSignature)
      {
        return;
      }

      // After ModifyGeometry, the definition is looked up again by index before each user-data
      // step instead of reusing the earlier reference. The instance attribute copy runs last,
      // after the signature and timestamp are written.
      if (doc.InstanceDefinitions.ModifyGeometry(idef.Index, renderResult.Geometry, renderResult.Attributes))
      {
        ValreLixPlugIn.Instance.GeometryModifiedThisIdlePass = true;
        idef = doc.InstanceDefinitions[idef.Index];
        idef.UserDictionary.Set(ObjectStringKeys.GENERATED_GEOMETRY_SIGNATURE, newSignature);
        idef = doc.InstanceDefinitions[idef.Index];
        idef.SetGeneratedTimestamp ();
        idef.CopyUserDictionaryToInstanceObjectsAttributes (true);
        idef.TrySetUnitSystem (doc.ModelUnitSystem);
      }
      else
      {
        // On failure no signature is stored, so the next call renders and tries again.
        RhinoApp.WriteLine("Error: Failed to update instance definition geometry for TOC.");
      }
    }
  }
}
