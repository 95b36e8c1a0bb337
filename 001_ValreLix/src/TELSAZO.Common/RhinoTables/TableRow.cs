// Rows and cells handed to RhinoTable.Render; a row's cells follow the spec's columns in order.
using System.Collections.Generic;

namespace TELSAZO.Common.RhinoTables
{
    public enum RowType { SectionHeader, Data }

    public class TableRow
    {
        /// <summary>
        /// SectionHeader rows render on the Header role's layer; every other row renders on
        /// RowCellText's.
        /// </summary>
        public RowType Type { get; set; }
        public RhinoTableRuntimeContext.TableTextRole TextRole { get; set; }
        /// <summary>
        /// Only Cells[0] is shown, in the first visible column.
        /// </summary>
        public bool SpanAllColumns { get; set; }
        /// <summary>
        /// Indexed by position in the spec's full column list, hidden columns included; only
        /// TextCell text is read, and other cells render blank.
        /// </summary>
        public List<TableCell> Cells { get; set; } = new();
    }

    public class TableCell
    {
        public TableRow ParentRow { get; set; }
        public TableColumn Column { get; set; }
        public CellVerticalAlignment VerticalAlignment { get; set; }
        public CellHorizontalAlignment HorizontalAlignment { get; set; }
    }

    public class TextCell : TableCell
    {
        public string Text { get; set; }
    }
}
