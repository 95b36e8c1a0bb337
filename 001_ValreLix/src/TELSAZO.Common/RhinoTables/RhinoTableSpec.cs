// Table description for the table engine: layout options, columns and paddings, all lengths in Units.
using System.Collections.Generic;
using System.Linq;

namespace TELSAZO.Common.RhinoTables
{
    public enum ColumnWidthMode { Auto, Span, Declared }

    public enum CellHorizontalAlignment { Left, Center, Right }

    public enum CellVerticalAlignment { Top, Middle, Bottom }

    // Lines drawn under rows (stored by name). Every style draws the line under the column headings.
    public enum TableRowUnderline
    {
        All,            // a line under every row
        FullStrongLine, // one closing line under the last row
        Single,         // only the line under the column headings
        Dashed          // as All, with the document's "Dashed" linetype
    }

    public sealed record CellPadding(double Horizontal, double Vertical)
    {
        public CellPadding(double uniform) : this(uniform, uniform) { }

        internal CellPadding Scale(double factor) => new(Horizontal * factor, Vertical * factor);
    }

    public class TableColumn
    {
        public ColumnWidthMode WidthMode { get; set; }
        public double MinWidth { get; set; }
        public string ColumnKey { get; set; }
        public string DefaultHeaderText { get; set; }
        public CellHorizontalAlignment HorizontalAlignment { get; set; }
        public CellPadding HeaderCellPadding { get; set; }
        public double DeclaredWidth { get; set; }
        public bool IsVisible { get; set; } = true;

        // A column spanning all visible columns, modelled on the Span column (throws when there is none).
        public static TableColumn CreateSpanColumn(List<TableColumn> columns)
        {
            TableColumn template = columns.First(c => c.WidthMode == ColumnWidthMode.Span);
            return new TableColumn
            {
                WidthMode = ColumnWidthMode.Span,
                ColumnKey = template.ColumnKey,
                HorizontalAlignment = template.HorizontalAlignment,
                HeaderCellPadding = template.HeaderCellPadding,
                MinWidth = columns.Where(c => c.IsVisible).Sum(c => c.MinWidth)
            };
        }
    }

    public class RhinoTableSpec
    {
        public string TableName { get; set; }
        public string TableDescription { get; set; }
        public string Version { get; set; }
        public bool IncludeTitle { get; set; }
        public bool IncludeDescription { get; set; }
        public bool IncludeHeaderRow { get; set; }
        public bool DrawBorder { get; set; }
        public bool ForceUpperCase { get; set; }
        public double MinTableWidth { get; set; }
        public double BaseFontSizePaperUnits { get; set; }
        public double ModelScale { get; set; } = 1.0;
        public double ChromeGapAfterTitle { get; set; }
        public double ChromeGapBeforeTable { get; set; }
        public TableRowUnderline UnderlineStyle { get; set; }
        public CellPadding CellPadding { get; set; } = new(0);
        public CellPadding ChromePadding { get; set; } = new(0);
        public System.Guid TableIdentifier { get; set; }
        public UnitSystem Units { get; set; } = UnitSystem.Millimeters;
        public List<TableColumn> TableColumns { get; set; } = new();

        // Rescales every length from Units to target and returns this spec, now in target units.
        public RhinoTableSpec ConvertUnits(UnitSystem target)
        {
            double f = RhinoMath.UnitScale(Units, target);
            MinTableWidth *= f;
            BaseFontSizePaperUnits *= f;
            ChromeGapAfterTitle *= f;
            ChromeGapBeforeTable *= f;
            CellPadding = CellPadding?.Scale(f);
            ChromePadding = ChromePadding?.Scale(f);
            foreach (TableColumn c in TableColumns)
            {
                c.MinWidth *= f;
                c.DeclaredWidth *= f;
                c.HeaderCellPadding = c.HeaderCellPadding?.Scale(f);
            }
            Units = target;
            return this;
        }
    }
}
