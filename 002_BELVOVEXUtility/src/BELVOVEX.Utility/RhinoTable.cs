using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using BELVOVEX.Utility.ExtensionMethods;

namespace BELVOVEX.Utility
{
    //Class that wraps table functionality
    public class RhinoTable
    {

        private const double CELL_PADDING_VERTICAL = 1.0; // 1mm. 
        private const double CELL_PADDING_HORIZONTAL = 2.0; // 2mm

        public static string TableIdentifierKey { get => TABLE_IDENTIFIER_KEY; }
        public static string TableTimestampKey { get => TABLE_TIMESTAMP_KEY; }
        public static string TableTitleKey { get => TABLE_TITLE_KEY; }
        private static readonly string TABLE_IDENTIFIER_KEY = "table.identifier";
        private static readonly string TABLE_TIMESTAMP_KEY = "table.timestamp";
        private static readonly string TABLE_TITLE_KEY = "table.title";
        private string SafeCellString(string in_value)
        {
            string result = "";
            if (in_value != null)
            {
                result = in_value;
            }
            return result;
        }

        public enum RowType
        {
            HEADER = 0,
            COLUMN = 1,
            SECTION = 2,
            DATA = 3,
            INVALID = 4
        }

        public enum TableRowUnderline
        {
            None = 0,
            Every = 1,
            HeadingOnly = 2,
            HeadingAndLast = 3
        }


        



        public enum ColumnType
        {
            Text = 0,
            Image = 1
        }

        /// <summary>
        /// Struct defining maximum dimensions needed to show row contents at certain heights.
        /// Calculates RowHeight, RowWidth, CellWidths.
        /// </summary>
        public struct MaxRowDimensions
        {
            /// <summary>
            /// Maximum row height
            /// </summary>
            public double RowHeight;
            /// <summary>
            /// Maximum row width
            /// </summary>
            public double RowWidth;
            /// <summary>
            /// List of maximum cell widths for each cell
            /// </summary>
            public List<double> CellWidths;
        }

        /// <summary>
        /// Struct to retain the maximum size values of cells in a table.
        /// Table geometry generation can then be assisted by pre-calculating the
        /// desired final size of the table.
        /// </summary>
        public struct TableDimensions
        {
            /// <summary>
            /// Total height, row[0].Height + row[1].Height...
            /// </summary>
            public double TableHeight;
            /// <summary>
            /// Total width, cell[0]Width + cell[1]Width...
            /// </summary>
            public double TableWidth;
            /// <summary>
            /// Maximum width of cell within each column
            /// </summary>
            public List<double> ColumnWidthMax;
            /// <summary>
            /// Metadata relating to columns
            /// </summary>
            public List<ColumnHeaderProperties> ColumnHeaderProperties;
        }

        /// <summary>
        /// Data entry for geometry and attributes pair
        /// </summary>
        public struct TableGeometryRow
        {
            public GeometryBase GeometryBase;
            public ObjectAttributes ObjectAttributes;
        }
        /// <summary>
        /// Class representing image metadata serialized in a single string:
        /// [file path]|[identifier]|[height]|[width]
        /// </summary>
        public struct ImageMetadata
        {
            public string Path;
            public string Identifier;
            public double Height;
            public double Width; 

            public static ImageMetadata Parse(string in_string)
            {
                string[] splitString = in_string.Split('|');
                ImageMetadata result = new ImageMetadata();

                // Valid imagemeta data needs 4 properties
                if (splitString.Count() != 4)
                {
                    return result;
                }


                result.Path = splitString[0];
                result.Identifier = splitString[1];
                if (!double.TryParse(splitString[2], out result.Height))
                {
                    result.Height = 5;
                }
                if (!double.TryParse(splitString[3], out result.Width))
                {
                    result.Width = 5;
                }
                
                return result;
            }
        }

        /// <summary>
        /// Column header properties, size, image meta
        /// </summary>
        public struct ColumnHeaderProperties
        {
            private ColumnType columnType;
            private TextHorizontalAlignment horizontalAlignment;
            private TextVerticalAlignment verticallAlignment;
            private double width;
            private string annotation_style;

            public static ColumnHeaderProperties Parse(string in_string)
            {
                ColumnHeaderProperties result = new ColumnHeaderProperties();
                /*
                    TYPE = 0
                    HALIGNMENT = 1
                    VALIGNMENT = 2
                    WIDTH = 3
                    STYLENAME = 4
                */
                result.ColumnType = ColumnType.Text;
                result.horizontalAlignment = TextHorizontalAlignment.Left;
                result.verticallAlignment = TextVerticalAlignment.Top;
                result.width = 0;
                result.AnnotationStyle = "Default";

                string[] splitData = in_string.Split('|');
                if (splitData.Length != 5)
                {
                    return result;
                }

                Enum.TryParse(splitData[0], out result.columnType);
                Enum.TryParse(splitData[1], out result.horizontalAlignment);
                Enum.TryParse(splitData[2], out result.verticallAlignment);
                double.TryParse(splitData[3], out result.width);
                // style name

                if (splitData[4].Length > 0)
                {
                    result.annotation_style = splitData[4];
                }
                
                
                return result;
            }

            public TextHorizontalAlignment HorizontalAlignment { get => horizontalAlignment; set => horizontalAlignment = value; }
            public TextVerticalAlignment VerticallAlignment { get => verticallAlignment; set => verticallAlignment = value; }
            public double Width { get => width; set => width = value; }
            public string AnnotationStyle { get => annotation_style; set => annotation_style = value; }
            public ColumnType ColumnType { get => columnType; set => columnType = value; }
        }

        /// <summary>
        /// Vertical and horizontal padding of each grid cell.
        /// </summary>
        public struct CellPadding
        {
            public double Vertical;
            public double Horizontal;
        }

        /// <summary>
        /// Class storing data that represents a cell in a table grid. 
        /// A cell can contain a single string or a group of child cells
        /// </summary>
        public class CellData
        {
            private List<CellData> _Children;
            public CellType Type;
            public string Value;

            public CellData()
            {
                _Children = new List<CellData>();
            }

            /// <summary>
            /// Child cells
            /// </summary>
            public List<CellData> Children { get => _Children; }

            /// <summary>
            /// Adds a cell to Children list
            /// </summary>
            /// <param name="child"></param>
            public void Add(CellData child)
            {
                _Children.Add(child);
            }

            public enum CellType
            {
                STRING = 0,
                IMAGE = 1
            }

        }

        /// <summary>
        /// Data structure to store list of Geometry Base and Attributes used for corresponte geometery creation
        /// </summary>
        public class TableGeometry : IEnumerable<TableGeometryRow>
        {
            private List<GeometryBase> _Geometry;
            private List<ObjectAttributes> _Attributes;
            private TableDimensions _Dimensions;
            private List<TableGeometryRow> _TableGeometryRows;

            public TableGeometry()
            {
                _Geometry = new List<GeometryBase>();
                _Attributes = new List<ObjectAttributes>();
                _TableGeometryRows = new List<TableGeometryRow>();
            }
            /// <summary>
            /// Adds geometry base ant attributes pair to Geometry and Attributes 
            /// </summary>
            /// <param name="geometry"></param>
            /// <param name="attributes"></param>
            public void Add( GeometryBase geometry, ObjectAttributes attributes)
            {
                _Geometry.Add(geometry);
                _Attributes.Add(attributes);
                _TableGeometryRows.Add(new TableGeometryRow() {
                    GeometryBase = geometry,
                    ObjectAttributes = attributes,
                });
            }

            public IEnumerator<TableGeometryRow> GetEnumerator()
            {
                return ((IEnumerable<TableGeometryRow>)_TableGeometryRows).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<TableGeometryRow>)_TableGeometryRows).GetEnumerator();
            }

            /// <summary>
            /// List of geometry
            /// </summary>
            public List<GeometryBase> Geometry { get => _Geometry; }
            /// <summary>
            /// List of attributes
            /// </summary>
            public List<ObjectAttributes> Attributes { get => _Attributes; }
            /// <summary>
            /// Length, assumes both Geometry and Attribute lists are the same length
            /// </summary>
            public int Length { get => _Attributes.Count; }
            public TableDimensions Dimensions { get => _Dimensions; set => _Dimensions = value; }
        }

        /// <summary>
        /// Calculates the maximum width and height of a single row of data. Taking padding into account.
        /// Does not return different possible heights with reduced width based on wrapping. 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="row"></param>
        /// <param name="plane"></param>
        /// <param name="style"></param>
        /// <param name="wrapped"></param>
        /// <param name="rectWidth"></param>
        /// <param name="rotationRadians"></param>
        /// <param name="cell_padding"></param>
        /// <returns></returns>
        private static MaxRowDimensions CalculateMaximumRowDimensions(RhinoDoc doc, List<String> row, Plane plane, List<ColumnHeaderProperties> column_properties, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians, CellPadding cell_padding)
        {
            return CalculateMaximumRowDimensions(doc, row, plane, column_properties, style, wrapped, rectWidth, rotationRadians, cell_padding, style.DimensionScale);
        }

        private static MaxRowDimensions CalculateMaximumRowDimensions(RhinoDoc doc, List<String> row, Plane plane, List<ColumnHeaderProperties> column_properties, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians, CellPadding cell_padding, double model_space_scale)
        {
            List<double> cellHeights = new List<double>();
            List<double> cellWidths = new List<double>();
            TextEntity maxStringHeightTextEntity = TextEntity.CreateWithRichText("Mj", plane, style, wrapped, rectWidth, rotationRadians);
            BoundingBox maxStringHeightTextEntityBoundingBox = maxStringHeightTextEntity.GetBoundingBox(plane);
            double maxStringHeight = Math.Abs( maxStringHeightTextEntityBoundingBox.Min.Y) + (cell_padding.Vertical * 2);
            
            RowType currentRowType = (RowType)Enum.Parse(typeof(RowType), row[0]);
            // Iterate over cells in row, skipping first as this is row label.
            for (int i = 1; i < row.Count; i++)
            {
                string cellContent = row[i] == null ? " " : row[i];
                if(cellContent == string.Empty)
                {
                    cellContent = " ";
                }
                ColumnHeaderProperties columnHeaderProperty = column_properties[i];

                switch(columnHeaderProperty.ColumnType)
                {
                    case ColumnType.Text:
                    {
                        TextEntity textEntity = TextEntity.CreateWithRichText(cellContent, plane, style, true, columnHeaderProperty.Width, rotationRadians);
                        textEntity.DimensionScale = model_space_scale;
                        if (currentRowType == RowType.SECTION)
                        {
                            textEntity.TextHeight = textEntity.TextHeight * 1.2;
                        }
                        BoundingBox textEntityBoundingBox = textEntity.GetBoundingBox(plane);

                        double cellWidth = Math.Abs(textEntityBoundingBox.Max.X) + (cell_padding.Horizontal * 2) * model_space_scale;
                        double cellHeight = Math.Abs( textEntityBoundingBox.Min.Y) + (cell_padding.Vertical * 2) * model_space_scale;

                        cellHeight = Math.Max(maxStringHeight * model_space_scale, cellHeight );
                        if (columnHeaderProperty.Width <= 0)
                        {
                            cellWidths.Add(cellWidth);
                        } else
                        {
                            cellWidths.Add((columnHeaderProperty.Width + cell_padding.Horizontal * 2) * model_space_scale);
                        }
                        
                        cellHeights.Add(cellHeight);

                        break;
                    }
                    case ColumnType.Image:
                    {
                        ImageMetadata metadata = ImageMetadata.Parse(cellContent);
                        if (File.Exists(metadata.Path))
                        {
                            
                            using System.Drawing.Image image = System.Drawing.Image.FromFile(metadata.Path);
                            double cellWidth = metadata.Width * model_space_scale;
                            double aspectRatio = (double)image.Width / (double)image.Height;
                            double cellHeight = cellWidth / aspectRatio;
                            
                            int materialIndex = doc.Materials.Find(metadata.Identifier, false);
                            if (materialIndex < 0)
                            {
                                materialIndex = doc.Materials.Add();
                                Material mat = doc.Materials[materialIndex];
                                mat.Name = metadata.Identifier;
                                mat.SetBitmapTexture( metadata.Path);
                                
                                mat.DisableLighting = true;
                                mat.CommitChanges();
                            }

                            
                            cellWidths.Add(cellWidth + cell_padding.Horizontal * 2 * model_space_scale);
                            cellHeights.Add( cellHeight + (cell_padding.Vertical * 2) * model_space_scale);
                        } else
                        {
                            cellWidths.Add(cell_padding.Horizontal * 2 * model_space_scale);
                            cellHeights.Add(cell_padding.Vertical * 2 * model_space_scale);
                        }
                        break;
                    }
                }
            }
            return new MaxRowDimensions()
            {
                RowWidth = cellWidths.Max(),
                RowHeight = cellHeights.Max(),
                CellWidths = cellWidths
            };
        }

        /// <summary>
        /// Calculates and returns the maximum dimensions a table can be
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="table_rows"></param>
        /// <param name="plane"></param>
        /// <param name="style"></param>
        /// <param name="wrapped"></param>
        /// <param name="rectWidth"></param>
        /// <param name="rotationRadians"></param>
        /// <param name="cell_padding"></param>
        /// <returns></returns>
        private static TableDimensions CalculateMaximumTableDimensions(RhinoDoc doc, List<List<String>> table_rows, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians, CellPadding cell_padding, double min_table_width)
        {
            return CalculateMaximumTableDimensions(doc, table_rows, plane, style, wrapped, rectWidth, rotationRadians, cell_padding, min_table_width, style.DimensionScale);
        }

        private static TableDimensions CalculateMaximumTableDimensions(RhinoDoc doc, List<List<String>> table_rows, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians, CellPadding cell_padding, double min_table_width, double model_space_scale)
        {
            List<double> cellHeights = new List<double>();
            List< double > rowWidths = new List<double>();
            List<List<double>> cellWidthsRaw = new List<List<double>>();
            List<double> cellWidthMax = new List<double>();
            List < ColumnHeaderProperties > columnProperties = new List<ColumnHeaderProperties>();
            // Extract header
            foreach(string header in table_rows[0])
            {
                columnProperties.Add(ColumnHeaderProperties.Parse(header));
            }
            // Get Row widths
            foreach (List<string> row in table_rows)
            {
                // skip header as this can dominate the table's width.
                RowType rowType = (RowType)Enum.Parse(typeof(RowType), row[0]);
                if(rowType == RowType.HEADER)
                {
                    continue;
                }
                MaxRowDimensions rowMaxDimensions = CalculateMaximumRowDimensions(doc, row, plane, columnProperties, style, wrapped, rectWidth, rotationRadians, cell_padding, model_space_scale);
                cellHeights.Add(rowMaxDimensions.RowHeight);
                rowWidths.Add(rowMaxDimensions.RowWidth);
                cellWidthsRaw.Add( rowMaxDimensions.CellWidths );
                
            }

            List<List<double>> result = cellWidthsRaw.SelectMany(
                Table => Table.Select((item, index) => new { item, index })
            )
            .GroupBy(i => i.index, i => i.item)
            .Select(g => g.ToList()).ToList()
            ;

            foreach (List<double> cellGroup in result)
            {
                cellWidthMax.Add(cellGroup.Max());
            }
            
            TableDimensions tableDimensions = new TableDimensions() { 
                TableHeight = cellHeights.Sum(), 
                TableWidth = cellWidthMax.Sum(),
                ColumnWidthMax = cellWidthMax,
                ColumnHeaderProperties = columnProperties,
            };
            if (tableDimensions.TableWidth < min_table_width)
            {
                double additional = min_table_width - tableDimensions.TableWidth;
                for(int i = tableDimensions.ColumnWidthMax.Count; i > 0; i--)
                {
                    if(tableDimensions.ColumnHeaderProperties[i].Width <= 0)
                    {
                        tableDimensions.ColumnWidthMax[i - 1] += additional;
                        tableDimensions.TableWidth += additional;
                        break;
                    }
                }
                
            }

            return tableDimensions;

        }

        public static TableGeometry GenerateTableGeometry(RhinoDoc doc, Layer report_layer, Layer report_layer_image, List<List<String>> table_data, Plane render_plane,  TableRowUnderline row_style, bool draw_table_boarder, double cell_padding_horizontal, double cell_padding_vertical, double min_table_width, DimensionStyle table_data_style, double model_space_scale, File3dm template_file)
        {
            TableGeometry result = new TableGeometry();
            

            CellPadding cellPadding = new CellPadding()
            {
                Horizontal = cell_padding_horizontal,
                Vertical = cell_padding_vertical
            };
            double PIPE_ROW_TEXT_ROTATION = 0;

            // Make copy of render plane
            Plane processingRenderPlane = render_plane.Clone();
            Plane copyRenderPlane = render_plane.Clone();
            List<ColumnHeaderProperties> ColumnProperties = new List<ColumnHeaderProperties>();

            ObjectAttributes ObjectAttributesDefault = doc.CreateDefaultAttributes();
            ObjectAttributesDefault.LayerIndex = report_layer.Index;

            RhinoDoc_ExtensionMethods.GenerateDefaultStyles(doc, template_file);
            
            if(table_data.Count < 1)
            {
                return result;
            }
            List<string> tableHeaderRow = table_data[0];
            if (tableHeaderRow.Count == 0)
            {
                return result;
            }

            

            RowType rowType = RowType.INVALID;
            Enum.TryParse(tableHeaderRow[0], out rowType);
            if(rowType == RowType.HEADER)
            {
                foreach (string headerString in tableHeaderRow.Skip(1))
                    ColumnProperties.Add(ColumnHeaderProperties.Parse(headerString));
            } else
            {
                foreach(string _ in tableHeaderRow.Skip(1))
                    ColumnProperties.Add(ColumnHeaderProperties.Parse(""));
            }



            /*
            Each optimisation step could be its own function
                This first step gets the maximum table sizes
            */
            result.Dimensions = CalculateMaximumTableDimensions(doc, table_data, processingRenderPlane, table_data_style, false, 0, 0, cellPadding, min_table_width, model_space_scale);

            if (draw_table_boarder)
            {
                PolylineCurve outlineCurve = new Rectangle3d(
                    processingRenderPlane,
                    result.Dimensions.TableWidth,
                    -result.Dimensions.TableHeight
                ).ToPolyline().ToPolylineCurve();

                result.Add(outlineCurve, ObjectAttributesDefault);
            }

            // Iterate over table rows
            for(int tableRowIndex = 0; tableRowIndex < table_data.Count; tableRowIndex++)
            {
                List<string> tableRow = table_data[tableRowIndex];

                RowType currentRowType = (RowType)Enum.Parse(typeof(RowType), tableRow[0]);

                if(currentRowType == RowType.HEADER)
                {
                    continue;
                }

                MaxRowDimensions rowMaxDimensions = CalculateMaximumRowDimensions(doc, tableRow, processingRenderPlane, result.Dimensions.ColumnHeaderProperties, table_data_style, false, 0, 0, cellPadding, model_space_scale);
                // Skip label cell
                copyRenderPlane.OriginX = processingRenderPlane.OriginX;

                for (int tableCellIndex = 1; tableCellIndex < tableRow.Count; tableCellIndex++)
                {
                    string cellContent = tableRow[tableCellIndex] == null || tableRow[tableCellIndex] == string.Empty  ? " " : tableRow[tableCellIndex];
                    ColumnHeaderProperties columnHeaderProperties = ColumnProperties[tableCellIndex - 1];
                    double columnWidth = result.Dimensions.ColumnWidthMax[tableCellIndex - 1];

                    switch(columnHeaderProperties.ColumnType) {
                        case ColumnType.Text:
                        {
                            Plane cellRenderPlane = copyRenderPlane.Clone();
                            switch (columnHeaderProperties.HorizontalAlignment)
                            {
                                case TextHorizontalAlignment.Center:
                                {
                                    cellRenderPlane.OriginX += columnWidth / 2;
                                    break;
                                }
                                case TextHorizontalAlignment.Left:
                                {
                                    cellRenderPlane.OriginX += cell_padding_horizontal  * model_space_scale;
                                    break;
                                }
                                case TextHorizontalAlignment.Right:
                                {
                                    cellRenderPlane.OriginX += columnWidth;
                                    cellRenderPlane.OriginX -= cell_padding_horizontal  * model_space_scale;
                                    break;
                                }
                            }

                            switch(columnHeaderProperties.VerticallAlignment)
                            {
                                case TextVerticalAlignment.Bottom:
                                    cellRenderPlane.OriginY -= cell_padding_vertical * model_space_scale;
                                    break;
                                case TextVerticalAlignment.BottomOfBoundingBox:
                                    cellRenderPlane.OriginY -= cell_padding_vertical * model_space_scale;
                                    break;
                                case TextVerticalAlignment.BottomOfTop:
                                    cellRenderPlane.OriginY -= cell_padding_vertical * model_space_scale;
                                    break;
                                case TextVerticalAlignment.Middle:
                                    cellRenderPlane.OriginY -= cell_padding_vertical * model_space_scale;
                                    break;
                                case TextVerticalAlignment.MiddleOfBottom:
                                    cellRenderPlane.OriginY -= cell_padding_vertical * model_space_scale;
                                    break;
                                case TextVerticalAlignment.MiddleOfTop:
                                    cellRenderPlane.OriginY -= cell_padding_vertical * model_space_scale;
                                    break;
                                case TextVerticalAlignment.Top:
                                    cellRenderPlane.OriginY -= cell_padding_vertical * model_space_scale;
                                    break;
                            }
                            
                            TextEntity cellTextEntity;
                            
                            if(columnHeaderProperties.Width <= 0) // Defaults to auto, same as normal rich text but no wrapping - allows font overrides.
                            {
                                cellTextEntity = TextEntity.CreateWithRichText(
                                    cellContent, cellRenderPlane, table_data_style, false, 0, PIPE_ROW_TEXT_ROTATION
                                );
                            } else
                            {
                                cellTextEntity = TextEntity.CreateWithRichText(
                                    cellContent, cellRenderPlane, table_data_style, true, columnHeaderProperties.Width, PIPE_ROW_TEXT_ROTATION
                                );
                            }
                            
                            DimensionStyle newEntityDimStyle = cellTextEntity.GetDimensionStyle(table_data_style);
                            if(model_space_scale != newEntityDimStyle.DimensionScale)
                                newEntityDimStyle.DimensionScale = model_space_scale;
                            newEntityDimStyle.SetFieldOverride(DimensionStyle.Field.MeasurementScale);
                            switch (columnHeaderProperties.HorizontalAlignment)
                            {
                                case TextHorizontalAlignment.Center:
                                    cellTextEntity.Justification = TextJustification.Top | TextJustification.Center;
                                    newEntityDimStyle.TextHorizontalAlignment = TextHorizontalAlignment.Center;
                                    newEntityDimStyle.SetFieldOverride(DimensionStyle.Field.TextHorizontalAlignment);
                                    cellTextEntity.SetOverrideDimStyle(newEntityDimStyle);
                                    break;
                                case TextHorizontalAlignment.Left:
                                    cellTextEntity.Justification = TextJustification.Top | TextJustification.Left;
                                    newEntityDimStyle.SetFieldOverride(DimensionStyle.Field.TextHorizontalAlignment);
                                    cellTextEntity.SetOverrideDimStyle(newEntityDimStyle);
                                    break;
                                case TextHorizontalAlignment.Right:
                                    cellTextEntity.Justification = TextJustification.Top | TextJustification.Right;
                                    cellTextEntity.TextHorizontalAlignment = TextHorizontalAlignment.Right;
                                    newEntityDimStyle.TextHorizontalAlignment = TextHorizontalAlignment.Right;
                                    newEntityDimStyle.LeaderTextHorizontalAlignment = TextHorizontalAlignment.Right;
                                    newEntityDimStyle.SetFieldOverride(DimensionStyle.Field.TextHorizontalAlignment);
                                    cellTextEntity.SetOverrideDimStyle(newEntityDimStyle);
                                    break;
                            }

                            // Force header row texts to be bolded, via text entity API calls.
                            switch (currentRowType)
                            {
                                case RowType.COLUMN:
                                    cellTextEntity.SetBold(true);
                                    break;
                                case RowType.SECTION:
                                    cellTextEntity.SetBold(true);
                                    cellTextEntity.TextHeight = cellTextEntity.TextHeight * 1.2 ;
                                    cellTextEntity.DimensionStyle.SetFieldOverride(DimensionStyle.Field.TextHeight);
                                    cellTextEntity.FormatWidth = result.Dimensions.TableWidth;
                                    Rhino.RhinoApp.WriteLine(string.Format("Applying section width {0}",result.Dimensions.TableWidth));
                                    break;
                            }
                            
                            
                            result.Add(cellTextEntity, ObjectAttributesDefault);

                            break;
                        }
                        case ColumnType.Image:
                        {
                            ImageMetadata metadata = ImageMetadata.Parse(cellContent);
                            if (File.Exists(metadata.Path))
                            {


                                if(picFrameAttributeTemplate == null)
                                {
                                    // We don't have a persistent reference of the picture attributes,
                                    // add a pic frame, extract attributes, then remove.
                                    Guid guid = doc.Objects.AddPictureFrame(Rhino.Geometry.Plane.WorldXY, metadata.Path, false, 100, 100, true, false);
                                    picFrameAttributeTemplate = doc.Objects.FindId(guid).Attributes.Duplicate();
                                    doc.Objects.Delete(guid, true);
                                }
                                

                                

                                using System.Drawing.Image image = System.Drawing.Image.FromFile(metadata.Path);
                                double aspectRatio = (double)image.Width / (double)image.Height;
                                double imageHeight = metadata.Width / aspectRatio;

                                copyRenderPlane.OriginX  += cellPadding.Horizontal * model_space_scale;
                                copyRenderPlane.OriginY  -= cellPadding.Vertical * model_space_scale;

                                double imgWidth = (metadata.Width * model_space_scale);
                                double imgHeight = (imageHeight * model_space_scale);


                                NurbsSurface surface = NurbsSurface.CreateFromCorners(
                                    new Point3d(copyRenderPlane.OriginX, copyRenderPlane.OriginY - imgHeight, copyRenderPlane.OriginZ),
                                    new Point3d(copyRenderPlane.OriginX + imgWidth, copyRenderPlane.OriginY - imgHeight, copyRenderPlane.OriginZ),
                                    new Point3d(copyRenderPlane.OriginX + imgWidth, copyRenderPlane.OriginY, copyRenderPlane.OriginZ),
                                    new Point3d(copyRenderPlane.OriginX, copyRenderPlane.OriginY, copyRenderPlane.OriginZ)
                                );

                                int materialIndex = doc.Materials.Find(metadata.Identifier, false);
                                if (materialIndex < 0)
                                {
                                    materialIndex = doc.Materials.Add();
                                    Material mat = doc.Materials[materialIndex];
                                    mat.Name = metadata.Identifier;
                                    mat.SetBitmapTexture(metadata.Path);
                                    
                                    mat.DisableLighting = true;
                                    mat.CommitChanges();
                                }

                                ObjectAttributes oa = picFrameAttributeTemplate.Duplicate();
                                oa.MaterialIndex = materialIndex;
                                oa.MaterialSource = ObjectMaterialSource.MaterialFromObject;
                                oa.LayerIndex = report_layer_image.Index;

                                BoundingBox bbox = surface.GetBoundingBox(copyRenderPlane);
                                Interval xInterval = new Interval(bbox.Min.X, bbox.Max.X);
                                Interval yInterval = new Interval(bbox.Min.Y, bbox.Max.Y);
                                Interval zInterval = new Interval(bbox.Min.Z, bbox.Max.Z);


                                TextureMapping textureMapping = TextureMapping.CreatePlaneMapping(
                                    copyRenderPlane,
                                    xInterval,
                                    yInterval,
                                    zInterval
                                );
                                
                                
                                

                                result.Add(surface, oa);
                                copyRenderPlane.OriginX -= cellPadding.Horizontal * model_space_scale;
                                copyRenderPlane.OriginY += cellPadding.Vertical * model_space_scale;
                            }

                            break;
                        }
                    }

                    
                    copyRenderPlane.OriginX += columnWidth;

                }

                copyRenderPlane.OriginY -= rowMaxDimensions.RowHeight;
                
                switch (row_style)
                {
                    case TableRowUnderline.HeadingOnly:
                    case TableRowUnderline.HeadingAndLast:
                        if (currentRowType == RowType.COLUMN)
                        {
                            
                            Point3d lineStart = new Point3d(processingRenderPlane.OriginX, copyRenderPlane.OriginY, 0);
                            Point3d lineEnd = new Point3d(processingRenderPlane.OriginX + result.Dimensions.TableWidth, copyRenderPlane.OriginY, 0);
                            LineCurve line = new LineCurve(lineStart, lineEnd);
                            result.Add(line, ObjectAttributesDefault);
                        }
                        else if(row_style == TableRowUnderline.HeadingAndLast && tableRowIndex == table_data.Count - 1)
                        {
                            Point3d lineStart = new Point3d(processingRenderPlane.OriginX, copyRenderPlane.OriginY, 0);
                            Point3d lineEnd = new Point3d(processingRenderPlane.OriginX + result.Dimensions.TableWidth, copyRenderPlane.OriginY, 0);
                            LineCurve line = new LineCurve(lineStart, lineEnd);
                            result.Add(line, ObjectAttributesDefault);
                        }
                        break;
                    case TableRowUnderline.Every:

                        Point3d lineStart2 = new Point3d(processingRenderPlane.OriginX, copyRenderPlane.OriginY, 0);
                        Point3d lineEnd2 = new Point3d(processingRenderPlane.OriginX + result.Dimensions.TableWidth, copyRenderPlane.OriginY, 0);
                        LineCurve line2 = new LineCurve(lineStart2, lineEnd2);
                        result.Add(line2, ObjectAttributesDefault);
                        break;

                }
            }

            
            // Timestamp

            
            copyRenderPlane.OriginX = processingRenderPlane.OriginX + result.Dimensions.TableWidth;
            copyRenderPlane.OriginY = processingRenderPlane.OriginY - (result.Dimensions.TableHeight + (2.8 * model_space_scale));

            TextEntity timeStampTextEntity = TextEntity.Create(
                "GENERATED: %< UserText(\"block\", \"table.timestamp\", \"Auto generated. Do not edit!\", \"\") >%",
                copyRenderPlane,
                table_data_style,
                false,
                100,
                PIPE_ROW_TEXT_ROTATION);
            
            timeStampTextEntity.TextHorizontalAlignment = TextHorizontalAlignment.Right;
            timeStampTextEntity.DimensionStyle.SetFieldOverride(DimensionStyle.Field.TextHorizontalAlignment);
            timeStampTextEntity.TextHeight = timeStampTextEntity.TextHeight * 0.8;
            timeStampTextEntity.DimensionStyle.SetFieldOverride(DimensionStyle.Field.TextHeight);
            if (model_space_scale != timeStampTextEntity.DimensionScale)
            {
                timeStampTextEntity.DimensionScale = model_space_scale;
                timeStampTextEntity.DimensionStyle.SetFieldOverride(DimensionStyle.Field.MeasurementScale);
            }

            ObjectAttributes oaTimeStampMarker = ObjectAttributesDefault.Duplicate();
            oaTimeStampMarker.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject;
            oaTimeStampMarker.PlotWeight = -1.0;
            oaTimeStampMarker.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
            oaTimeStampMarker.ColorSource = ObjectColorSource.ColorFromObject;
            oaTimeStampMarker.ObjectColor = System.Drawing.Color.Firebrick;
            result.Add(timeStampTextEntity, oaTimeStampMarker);
            
            return result;
        }

        static private ObjectAttributes picFrameAttributeTemplate = null;

        public static InstanceDefinition GeneratePersistentDataTableInstance(
            RhinoDoc doc,
            Layer report_layer,
            Layer report_layer_image,
            Layer report_layer_block,
            TableGeometry table_geometry,
            Guid table_identifier,
            Plane render_plane,
            string table_name,
            string table_description,
            string instance_definition_suffix,
            bool include_title,
            DimensionStyle table_data_style,
            double model_space_scale,
            DateTime timestamp,
            Point3d? default_location = null
        )
        {
            double PIPE_ROW_TEXT_ROTATION = 0; // No rotation.
            double PIPE_ROW_TEXT_WIDTH = 0;
            
            ObjectAttributes ObjectAttributesDefault = doc.CreateDefaultAttributes();
            ObjectAttributesDefault.LayerIndex = report_layer.Index;
            
            
            Plane copyRenderPlane = render_plane.Clone();


            if (include_title)
            {
                copyRenderPlane.OriginY += 3 * model_space_scale;
                TextEntity tableTitleTextEntity = TextEntity.CreateWithRichText(
                        "%< UserText(\"block\", \"table.title\", \"Auto generated. Do not edit!\", \"\") >%",
                        copyRenderPlane, table_data_style, false, PIPE_ROW_TEXT_WIDTH, PIPE_ROW_TEXT_ROTATION
                    );
                DimensionStyle dimStyle = tableTitleTextEntity.GetDimensionStyle(table_data_style);
                if (model_space_scale != dimStyle.DimensionScale)
                {
                    dimStyle.DimensionScale = model_space_scale;
                    dimStyle.SetFieldOverride(DimensionStyle.Field.MeasurementScale);
                }

                tableTitleTextEntity.SetOverrideDimStyle(dimStyle);
                tableTitleTextEntity.SetBold( true );
                tableTitleTextEntity.TextHeight = table_data_style.TextHeight * 1.4;
                tableTitleTextEntity.TextVerticalAlignment = TextVerticalAlignment.Bottom;
                table_geometry.Add(tableTitleTextEntity, ObjectAttributesDefault);
            }

            string instanceName = string.Empty;
            if (instance_definition_suffix != string.Empty)
                instanceName = string.Format("ES_{0}_{1}", table_name, instance_definition_suffix);
            else instanceName = string.Format("ES_{0}", table_name);



            bool localCreateInstance = true;
            foreach (InstanceDefinition instanceDefinition in doc.InstanceDefinitions)
            {
                if (instanceDefinition.IsDeleted)
                {
                    continue;
                }
                if (!instanceDefinition.UserDictionary.ContainsKey(TABLE_IDENTIFIER_KEY))
                {
                    continue;
                }

                Guid guid = Guid.Empty;
                try
                {
                    guid = instanceDefinition.UserDictionary.GetGuid(TABLE_IDENTIFIER_KEY);
                }
                catch
                {
                    try
                    {
                        guid = Guid.Parse(instanceDefinition.UserDictionary.GetString(TABLE_IDENTIFIER_KEY));
                    }
                    catch
                    {
                        continue;
                    }
                }
                if (guid == table_identifier)
                {
                    // Potential issue with time stamp generation not being overwritten upon reuse of instance defintion
                    // Set these to ensure they are updated.
                    doc.InstanceDefinitions.Modify(instanceDefinition.Index, instanceName, table_description, true);
                    doc.InstanceDefinitions.ModifyGeometry(instanceDefinition.Index, table_geometry.Geometry, table_geometry.Attributes);
                    doc.InstanceDefinitions[instanceDefinition.Index].UserDictionary.Set(
                        TABLE_TIMESTAMP_KEY,
                        timestamp.ToString("dd/MM/yyyy HH:mm:ss")
                    );
                    doc.InstanceDefinitions[instanceDefinition.Index].UserDictionary.Set(
                        TABLE_TITLE_KEY,
                        table_name
                    );
                    instanceDefinition.CopyUserDictionaryToInstanceObjectsAttributes(true);
                    localCreateInstance = false;
                    doc.Views.RedrawEnabled = true;
                    return instanceDefinition;

                }
            }
            if (localCreateInstance)
            {
                int instanceDefinitionIndex = doc.InstanceDefinitions.Add(
                        instanceName, table_description, Plane.WorldXY.Origin, table_geometry.Geometry, table_geometry.Attributes
                    );
                if (instanceDefinitionIndex == -1)
                {
                    return null;
                }

                if (instanceDefinitionIndex >= 0)
                {
                    // GUID to define when template has been altered and therefore if instance definitions need updated.
                    doc.InstanceDefinitions[instanceDefinitionIndex].UserDictionary.Set(
                        TABLE_IDENTIFIER_KEY, table_identifier
                    );
                    // Area for time stamp later on if required.
                    doc.InstanceDefinitions[instanceDefinitionIndex].UserDictionary.Set(
                        TABLE_TIMESTAMP_KEY, timestamp.ToString("dd/MM/yyyy HH:mm:ss")
                    );
                    doc.InstanceDefinitions[instanceDefinitionIndex].UserDictionary.Set(
                        TABLE_TITLE_KEY, table_name
                    );
                }
                
                // Add instances to model
                ObjectAttributes instanceObjectAttributes = doc.CreateDefaultAttributes();
                instanceObjectAttributes.LayerIndex = report_layer_block.Index;
                Transform instanceTransform = Transform.Identity;
                if(default_location != null)
                {
                    instanceTransform = Transform.Translation( new Vector3d(default_location.Value ));
                }                

                Guid instanceObjectGuid = doc.Objects.AddInstanceObject( instanceDefinitionIndex, instanceTransform, instanceObjectAttributes );
                InstanceDefinition instanceDefinitionRecord = doc.InstanceDefinitions[instanceDefinitionIndex];
                instanceDefinitionRecord.CopyUserDictionaryToInstanceObjectsAttributes(true);
                doc.Views.RedrawEnabled = true;
                return instanceDefinitionRecord;
            }
            doc.Views.RedrawEnabled = true;
            return null;
            
        }
        
        public static bool InsertTableGeometry(RhinoDoc doc, TableGeometry table_geometry, Plane render_plane)
        {
            foreach (TableGeometryRow row in table_geometry)
            {
                doc.Objects.Add(row.GeometryBase, row.ObjectAttributes);
            }
            return true;
        }
    }
}
