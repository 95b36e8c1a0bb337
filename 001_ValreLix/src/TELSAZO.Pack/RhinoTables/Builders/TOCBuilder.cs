using TELSAZO.Common.RhinoTables;
using TELSAZO.Core.Domain;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELSAZO.Pack.RhinoTables.Builders
{
    /// <summary>
    /// Builds the default drawing-register table spec and the register rows taken from the
    /// document's printable page views.
    /// </summary>
    public static class TOCBuilder
    {
        // Defaults are applied in millimetres because the internal cell
        // measurements (font size, padding, column widths) are stored in the
        // spec's Units. The spec is created with Millimeters and then
        // converted to the requested paper units via ConvertUnits.
        // That way authored values (2 mm text, 1.5 mm padding,
        // 250 mm min width) stay as written and land on the correct page
        // scale regardless of the source document's model units.
        private const double DefaultFontSizeMm = 2.0;
        private const double DefaultMinTableWidthMm = 250.0;
        private const double DefaultPaddingMm = 1.5;
        private const double DefaultChromeGapMm = 1.5;
        private const double DefaultHeaderPaddingMm = 1.5;

        public static RhinoTableSpec BuildDefaultSpec()
        {
            return BuildDefaultSpec(UnitSystem.Millimeters);
        }

        public static RhinoTableSpec BuildDefaultSpec(UnitSystem paperUnit)
        {
            return BuildDefaultSpec(paperUnit, true, true);
        }

        public static RhinoTableSpec BuildDefaultSpec(
            UnitSystem paperUnit, bool showScaleColumn, bool showRevisionColumn)
        {
            // BuildDefaultSpecMm also fills TableColumns, but with both optional columns shown.
            // The next line replaces them so the caller's visibility flags take effect.
            RhinoTableSpec spec = BuildDefaultSpecMm();
            spec.TableColumns = DefaultColumnsInMM(showScaleColumn, showRevisionColumn);
            // Every millimetre value, the replaced columns included, is in place before this
            // conversion, which runs last.
            return spec.ConvertUnits(paperUnit);
        }

        private static RhinoTableSpec BuildDefaultSpecMm()
        {
            // A new Guid is made on every call, so two default specs never share a
            // TableIdentifier.
            return new RhinoTableSpec
            {
                TableName = TELSAZO.Pack.Language.Strings.DrawingRegister,
                TableDescription = TELSAZO.Pack.Language.Strings.GeneratedObjectWarning,
                IncludeTitle = true,
                IncludeDescription = false,
                MinTableWidth = DefaultMinTableWidthMm,
                Version = "1.0",
                IncludeHeaderRow = true,
                DrawBorder = false,
                UnderlineStyle = TableRowUnderline.All,
                CellPadding = new CellPadding(DefaultPaddingMm),
                TableIdentifier = System.Guid.NewGuid(),
                Units = UnitSystem.Millimeters,
                BaseFontSizePaperUnits = DefaultFontSizeMm,
                ModelScale = 1.0,
                ChromeGapAfterTitle = DefaultChromeGapMm,
                ChromeGapBeforeTable = DefaultChromeGapMm,
                ChromePadding = new CellPadding(DefaultChromeGapMm),
                TableColumns = DefaultColumnsInMM(true, true)
            };
        }

        private static System.Collections.Generic.List<TableColumn> DefaultColumnsInMM(
            bool showScaleColumn, bool showRevisionColumn)
        {
            // Only the id column is given this header padding; the other columns keep whatever
            // TableColumn defaults to.
            CellPadding headerPadding = new CellPadding(DefaultHeaderPaddingMm);
            return new System.Collections.Generic.List<TableColumn>
            {
                new TableColumn
                {
                    // All four columns always exist, and scale and revision are hidden through
                    // IsVisible. BuildRows always emits four cells in this order (id, title,
                    // scale, revision), so removing or reordering a column would shift the cells.
                    WidthMode = ColumnWidthMode.Auto,
                    MinWidth = 30,
                    ColumnKey = "id",
                    DefaultHeaderText = TELSAZO.Pack.Language.Strings.DWG.ToUpper(),
                    HorizontalAlignment = CellHorizontalAlignment.Left,
                    HeaderCellPadding = headerPadding
                },
                new TableColumn
                {
                    ColumnKey = "title",
                    DefaultHeaderText = TELSAZO.Pack.Language.Strings.Title.ToUpper(),
                    HorizontalAlignment = CellHorizontalAlignment.Left,
                    WidthMode = ColumnWidthMode.Span
                },
                new TableColumn
                {
                    ColumnKey = "scale",
                    DefaultHeaderText = TELSAZO.Pack.Language.Strings.Scale.ToUpper(),
                    HorizontalAlignment = CellHorizontalAlignment.Center,
                    WidthMode = ColumnWidthMode.Declared,
                    DeclaredWidth = 30,
                    IsVisible = showScaleColumn
                },
                new TableColumn
                {
                    ColumnKey = "revision",
                    DefaultHeaderText = TELSAZO.Pack.Language.Strings.Rev.ToUpper(),
                    HorizontalAlignment = CellHorizontalAlignment.Center,
                    WidthMode = ColumnWidthMode.Declared,
                    DeclaredWidth = 30,
                    IsVisible = showRevisionColumn
                }
            };
        }

        // Builds the TOC row structure from the live document's printable page
        // views, grouped by category derived from the PageName prefix.

        internal static List<TableRow> BuildRows(
            TELSAZO.Common.RhinoTables.RhinoTableSpec spec, RhinoDoc doc, string categoryKeyFilter = null, bool showSectionRowWhenFiltered = false)
        {
            List<TableRow> rows = new List<TableRow>();
            // Page names are matched against these category keys in array order. The same array
            // drives the filter, the grouping and the section titles.
            KeyValuePair<string, string>[] categories = TELSAZO.Pack.ValreLixPlugIn.Instance.DocumentSettings.GetDrawingCategories();
            // A null or empty filter means every category is included.
            bool isFiltered = !string.IsNullOrEmpty(categoryKeyFilter);

            // Only printable pages are kept, sorted by page name ignoring case. They are grouped
            // by category display name and the groups are ordered by their first page name.
            // GroupBy keeps source order, so rows within a group stay sorted. Pages with no
            // matching category fall into one group whose key is empty. Two keys with the same
            // display name merge into one group.
            foreach (var grp in
                doc.Views.GetPageViews()
                    .Where(v => v.GetPrint())
                    .Where(v => !isFiltered ||
                                string.Equals(GetCategoryKey(v.PageName, categories),
                                        categoryKeyFilter,
                                        StringComparison.OrdinalIgnoreCase))
                    .OrderBy(v => v.PageName, System.StringComparer.OrdinalIgnoreCase)
                    .ToList()
                    .GroupBy(v => GetCategoryDisplayName(v.PageName, categories),
                             System.StringComparer.OrdinalIgnoreCase)
                    .OrderBy(g => g.Min(rpv => rpv.PageName),
                             System.StringComparer.OrdinalIgnoreCase))
            {
                // A section header is emitted for every group when unfiltered. With a filter, it
                // is emitted only when the caller asks for it.
                if ( (!isFiltered) | showSectionRowWhenFiltered )
                { 
                    TableRow sectionRow = new TableRow
                    {
                        Type = RowType.SectionHeader,
                        TextRole = TELSAZO.Common.RhinoTables.RhinoTableRuntimeContext.TableTextRole.SpannedSectionHeader,
                        SpanAllColumns = true,
                        Cells = new System.Collections.Generic.List<TableCell>()
                    };

                    // The cell spans every visible column of the live layout.
                    // It needs a real TableColumn instance so FlattenRows can
                    // populate worldX / worldWidth (the same source that stamps
                    // userLocation), which the PositionPass reads for X. Leaving
                    // Column null would leave the cell at worldWidth=0 and thus
                    // a zero-length anchor line.
                    var sectionCell = new TextCell
                    {
                        Text = grp.Key ?? string.Empty,
                        ParentRow = sectionRow,
                        VerticalAlignment = CellVerticalAlignment.Middle,
                        HorizontalAlignment = CellHorizontalAlignment.Left
                    };
                    // Any failure to build the span column is swallowed, so one bad column set
                    // cannot stop the register from being built.
                    try
                    {
                        sectionCell.Column = TableColumn.CreateSpanColumn(spec.TableColumns);
                    }
                    catch
                    {
                        // Span template may be missing; cell retains Column =
                        // null and the TOC layout handles the fallback.
                    }
                    sectionRow.Cells.Add(sectionCell);
                    rows.Add(sectionRow);
                }

                foreach (var rpv in grp)
                {
                    TableRow dataRow = new TableRow
                    {
                        Type = RowType.Data,
                        TextRole = TELSAZO.Common.RhinoTables.RhinoTableRuntimeContext.TableTextRole.Body,
                        Cells = new System.Collections.Generic.List<TableCell>()
                    };

                    // Null text from any page helper becomes empty, so a data row always carries
                    // four non-null cells.
                    var cellId = new TextCell { Text = rpv.PageName ?? string.Empty, ParentRow = dataRow };
                    var cellTitle = new TextCell { Text = rpv.GetDrawingTitle() ?? string.Empty, ParentRow = dataRow };
                    var cellScale = new TextCell { Text = rpv.GenerateLayoutScaleString() ?? string.Empty, ParentRow = dataRow };
                    var cellRev = new TextCell { Text = rpv.GetInferredLayoutRevision() ?? string.Empty, ParentRow = dataRow };

                    dataRow.Cells.Add(cellId);
                    dataRow.Cells.Add(cellTitle);
                    dataRow.Cells.Add(cellScale);
                    dataRow.Cells.Add(cellRev);

                    rows.Add(dataRow);
                }
                
            }
            return rows;
        }

        /// <summary>
        /// Returns the human-readable display name for <paramref name="pageName"/>,
        /// i.e. the value of whichever <c>{category, sheetname}</c> entry from the
        /// document's drawing-category list has a key that is a prefix of
        /// <paramref name="pageName"/>. Returns an empty string when no entry matches.
        /// </summary>
        private static string GetCategoryDisplayName(
            string pageName,
            KeyValuePair<string, string>[] categories)
        {
            // The first matching key in array order wins. If "A" is listed before "A1", page
            // "A1-101" gets A's name. Empty keys are skipped because every page name starts with
            // the empty string.
            if (string.IsNullOrEmpty(pageName) || categories == null)
                return string.Empty;

            for (int i = 0; i < categories.Length; i++)
            {
                string key = categories[i].Key;
                if (string.IsNullOrEmpty(key))
                    continue;

                if (pageName.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                    return categories[i].Value ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the display name of the drawing category whose key equals
        /// <paramref name="categoryKey"/>. Returns an empty string when no entry matches.
        /// </summary>
        internal static string GetCategoryDisplayNameForKey(
            string categoryKey,
            KeyValuePair<string, string>[] categories)
        {
            if (string.IsNullOrEmpty(categoryKey) || categories == null)
                return string.Empty;

            for (int i = 0; i < categories.Length; i++)
            {
                // This is an exact match ignoring case, not a prefix match. Null or empty keys
                // never match, because categoryKey is non-empty here.
                if (string.Equals(categories[i].Key, categoryKey, StringComparison.OrdinalIgnoreCase))
                    return categories[i].Value ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the matched drawing-category key for
        /// <paramref name="pageName"/>, i.e. the key that prefixes the page name.
        /// Returns an empty string when no entry matches.
        /// </summary>
        internal static string GetCategoryKey(
            string pageName,
            KeyValuePair<string, string>[] categories)
        {
            // This uses the same prefix rule and order as GetCategoryDisplayName, so a page's
            // filter key and its group always come from the same entry.
            if (string.IsNullOrEmpty(pageName) || categories == null)
                return string.Empty;

            for (int i = 0; i < categories.Length; i++)
            {
                string key = categories[i].Key;
                if (string.IsNullOrEmpty(key))
                    continue;

                if (pageName.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                    return key;
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves a raw 3-way filter string from the dialog into a category key suitable for
        /// <see cref="BuildRows(RhinoTableSpec, RhinoDoc, string, bool)"/>.
        /// </summary>
        internal static string ResolveFilterKey(
            string rawFilter,
            string hostPageName,
            KeyValuePair<string, string>[] categories)
        {
            // An empty string means no filter. AUTO_SECTION uses the host page's own key, which is
            // empty when the host page matches no category, so the register then lists everything.
            // Any other value is passed through as a literal key.
            if (string.IsNullOrEmpty(rawFilter) || rawFilter == SettingDefaults.TOC_FILTER_ALL)
                return string.Empty;

            if (rawFilter == SettingDefaults.TOC_FILTER_AUTO_SECTION)
                return GetCategoryKey(hostPageName, categories);

            return rawFilter;
        }
    }
}
