/*
 * Plain mutable holder for the field values of a template instance definition: its category,
 * linked definition ids, sheet size and scale, scalebar settings, and table-of-contents layout
 * options. It has no behavior. Every field is public and keeps its type's default value until a
 * caller sets it, so nothing here checks ranges or consistency between fields.
 */
using System;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Core.Domain.Enums;

namespace TELSAZO.Pack.ViewModels
{
    public class InstanceDefinitionFieldValues
    {
        // “Template Type” (e.g. Template, EmbeddedTemplate, etc.)
        public TemplateObjectCategory TemplateObjectCategory;

        // Maintain a link to the embedded drawing id (if one already exists)
        public Guid NorthArrowInstanceDefinitionId;
        /// <summary>
        /// Like the north arrow id, this keeps the id of a linked label definition when one exists.
        /// </summary>
        public Guid DefaultLabelInstanceDefinitionId;

        public ScalebarTargetUnits ScalebarTargetUnits;

        public string  Name;
        public string  Description;
        public double  Width;      // in model units
        public double  Height;     // in model units
        public double  Scale;      // model : paper ratio
        public string  PaperSizeCode;  // e.g. "A0", "A1", "A2", etc.
        public double  ScalebarIndex;
        public double  ScalebarTargetPaperWidth;
        public double  ScalebarTargetStops;
        public double  ScalebarTextHeight;
        public double  ScalebarBarHeight;
        public ScalebarStyle ScalebarStyle;
        /// <summary>
        /// The TOC fields describe the table-of-contents table. The section, data, header, title
        /// and description text each get their own height multiplier and font name. All of them
        /// except data rows also get a bold flag.
        /// </summary>
        public double  TOCMinTableWidth;
        public bool    TOCIncludeHeaderRow;
        public bool    TOCIncludeTitle;
        public bool    TOCIncludeDescription;
        public TableRowUnderline TOCUnderlineStyle;
        public double  TOCBaseFontSize;
        public bool    TOCDrawBorder;
        public double  TOCCellPadding;
        public double  TOCChromePadding;
        public bool    TOCForceUpperCase;
        public double  TOCSectionHeightMultiplier;
        public string  TOCSectionFontName;
        public bool    TOCSectionBold;
        public double  TOCDataHeightMultiplier;
        public string  TOCDataFontName;
        public bool    TOCShowScaleColumn;
        public bool    TOCShowRevisionColumn;
        public double  TOCHeaderHeightMultiplier;
        public string  TOCHeaderFontName;
        public bool    TOCHeaderBold;
        public double  TOCTableTitleHeightMultiplier;
        public string  TOCTableTitleFontName;
        public bool    TOCTableTitleBold;
        public double  TOCTableDescriptionHeightMultiplier;
        public string  TOCTableDescriptionFontName;
        public bool    TOCTableDescriptionBold;
        /// <summary>
        /// TOCShowSectionRowWhenFiltered sits next to TOCFilter and is a separate setting that
        /// stores whether section rows appear while a filter is set.
        /// </summary>
        public string  TOCFilter;
        public bool TOCShowSectionRowWhenFiltered;
    }
}
