/*
 * Writes parsed table rows into an Excel sheet in pages. JalvodexWorksheet receives column
 * metadata and field values as parser callbacks, keeps the visible columns in ExcelColumns, and
 * stores the values in an ExcelCellBuffer that writes a block of up to pagelen rows to the sheet
 * at a time. The first row triggers a title row, clears any existing table below it and adds a
 * header row. After parsing, the last partial page is flushed and the whole written range becomes
 * a styled list object tagged with the RestExcelTag. Number format overrides for single cells are
 * queued per column and applied when their page is flushed.
 */
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using System.IO;
using System.Threading.Tasks;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.Helpers;
using System.Threading;
using RestExcelAddIn.RESTXsd;

namespace RestExcelAddIn.RESTParsers
{
    /// <summary>
    /// One visible output column: its header text, .NET data type, optional number format and XSD
    /// type, plus format overrides for single rows of the current page.
    /// </summary>
    public class ExcelColumn
    {
        public string ColumnName;
        public Type DataType;
        public string Format;
        public int Index;
        public XsdType xsdType;
        /// <summary>
        /// Keys are 1-based row numbers within the column range being formatted, and SetRangeFormat
        /// clears the entries, so they only ever cover one page.
        /// </summary>
        private Dictionary<int, ExcelType> FmtExcepts = new Dictionary<int, ExcelType>();
        public ExcelColumn(string columnName, Type dataType, string format, XsdType xsdType)
        {
            ColumnName = columnName;
            DataType = dataType;
            Format = format;
            this.xsdType = xsdType;
        }
        /// <summary>
        /// A non-blank Format replaces the number format only for double and DateTime columns,
        /// keeping the alignment derived from the XSD type; every other column uses the XSD-derived
        /// type unchanged.
        /// </summary>
        public ExcelType ExcelType
        {
            get
            {
                ExcelType basicType = xsdType.ExcelTypeExt();
                if (DataType == typeof(double) ||
                    DataType == typeof(DateTime))
                {
                    if (!string.IsNullOrWhiteSpace(Format))
                    {
                        return new ExcelType(Format, basicType.HorizontalAlignment, DataType == typeof(DateTime));
                    }
                }
                return basicType;
            }
        }

        /// <summary>
        /// Formats the whole column range first and then applies the queued row overrides on top,
        /// so an override wins for its cell; the queue is then emptied for the next page.
        /// </summary>
        public void SetRangeFormat(Excel.Range range)
        {
            ExcelType exceltype = this.ExcelType;
            range.NumberFormat = exceltype.NumberFormat;
            range.HorizontalAlignment = exceltype.HorizontalAlignment;

            foreach (var fmt in FmtExcepts)
            {
                range.Cells[fmt.Key, 1].NumberFormat = fmt.Value.NumberFormat;
                range.Cells[fmt.Key, 1].HorizontalAlignment = fmt.Value.HorizontalAlignment;
            }
            FmtExcepts.Clear();
        }
        /// <summary>
        /// Dictionary.Add throws when the same row gets a second override before the next flush.
        /// </summary>
        public void AddFormatException(int row, ExcelType exceltype)
        {
            FmtExcepts.Add(row, exceltype);
        }
    }

    public class ExcelColumns : List<ExcelColumn>
    {
        /// <summary>
        /// The stored Index is the column's position in the list: ExcelColumn does not override
        /// Equals, so IndexOf finds this exact new object at the end.
        /// </summary>
        public int AddExcelColumn(JalvodexTableColumnMetadata columnMetadata)
        {
            ExcelColumn excelColumn = new ExcelColumn(columnMetadata.columnName, columnMetadata.DataType, columnMetadata.format, columnMetadata.xsdType);
            Add(excelColumn);

            excelColumn.Index = IndexOf(excelColumn);
            return excelColumn.Index;
        }
    }

    /// <summary>
    /// Holds one page of cell values as a pagelen × columnCount array. row is the position within
    /// the page, rowCount counts all rows written including the header, and page counts the pages
    /// already flushed.
    /// </summary>
    public class ExcelCellBuffer
    {
        private object[,] buffer;
        private ExcelColumns excols;
        private int pagelen;
        private Excel.Range topleft;
        private int row;
        private int rowCount;
        private int page;
        private int columnCount;
        private bool pageHasHeader;
        public ExcelCellBuffer()
        {
        }
        public bool Uninitialized { get => buffer == null; }

        public void Initialize(Excel.Range topleft, int pagelen, ExcelColumns excols)
        {
            this.topleft = topleft;
            // A page length below 1 falls back to 1000 rows.
            this.pagelen = pagelen < 1 ? 1000 : pagelen;
            this.excols = excols;
            columnCount = excols.Count;
            buffer = new object[this.pagelen, columnCount];
            ClearBuffer();
        }
        /// <summary>
        /// Filling the last row of the page (row reaches pagelen) flushes at once, so AddDataField
        /// always writes at an index below pagelen.
        /// </summary>
        public void IncRow()
        {
            row++;
            rowCount++;
            if (row == pagelen)
            {
                Flush();
            }
        }
        /// <summary>
        /// Example: filling buffer row 3 queues the override for range row 3 on the header page and
        /// for range row 4 on later pages.
        /// </summary>
        public void UpdateCellFormat(int col, ExcelType exceltype)
        {
            // The column range starts below the header on its page, else at buffer row 0, and is 1-based.
            excols[col].AddFormatException(pageHasHeader ? row : row + 1, exceltype);
        }

        public void AddDataField(int col, object value)
        {
            buffer[row, col] = value;
        }
        /// <summary>
        /// Formats each column's slice of the current page without the header row. Example: the
        /// first page holds a header and 4 data rows (row = 5), so rows = 4 and the slice starts 1
        /// row below topleft.
        /// </summary>
        private void SetColumnTypes(int rowOffset)
        {
            var rows = pageHasHeader ? row - 1 : row;
            // A page that holds only the header has no data rows to format.
            if (rows == 0) return;
            rowOffset = pageHasHeader ? rowOffset + 1 : rowOffset;
            var rangeColumn = topleft.Offset[rowOffset, 0].Resize[rows, 1];
            // Each pass moves the one-column range one column right, so excols order matches the
            // buffer's column order.
            for (int col = 0; col < columnCount; col++, rangeColumn = rangeColumn.Offset[0, 1])
            {
                excols[col].SetRangeFormat(rangeColumn);
            }
        }
        /// <summary>
        /// Applies the column formats, then writes the filled rows in one Value2 assignment
        /// starting page * pagelen rows below topleft; e.g. with pagelen 1000 the third page (page
        /// = 2) starts 2000 rows down. Placement relies on every earlier page holding exactly
        /// pagelen rows, as IncRow flushes only full pages and RetrieveFromStreamAsync flushes the
        /// partial page last.
        /// </summary>
        public void Flush()
        {
            // An empty page writes nothing and does not advance page.
            if (row == 0)
                return;

            int startRow = page * pagelen;
            SetColumnTypes(startRow);
            var startCell = startRow == 0 ?
                topleft :
                topleft.Offset[startRow];
            // dest spans only the filled rows, so the full pagelen-row array assigned to it
            // contributes only its top rows.
            var dest = startCell.Resize[row, columnCount];

            dest.Value2 = buffer;

            // Only the first page can start with the header; resetting row and clearing the array
            // prepare the next page.
            pageHasHeader = false;
            page++;
            row = 0;
            ClearBuffer();
        }

        /// <summary>
        /// Puts the column names into the current buffer row and advances. pageHasHeader tells
        /// SetColumnTypes and UpdateCellFormat that data rows start one row lower.
        /// </summary>
        public void FillTableHeaders()
        {
            for (int i = 0; i < columnCount; i++)
            {
                AddDataField(i, excols[i].ColumnName);
            }
            pageHasHeader = true;
            IncRow();
        }
        /// <summary>
        /// The table spans rowCount rows (header included) by all columns from topleft and is named
        /// after the report; the tag's id becomes the table comment.
        /// </summary>
        public void AddListObject(RestExcelTag tag)
        {
            Worksheet vstoWorksheet = topleft.Worksheet.GetVstoObject();
            Excel.Range newTableRange = topleft.Resize[rowCount, columnCount];
            ListObject newList = vstoWorksheet.Controls.AddListObject(newTableRange, tag.reportName);
            newList.HeaderRowRange.Columns.AutoFit();
            newList.TableStyle = JalvodexWorksheet.TABLE_STYLE;
            newList.Tag = tag;
            newList.Comment = tag.id;
        }

        public void ClearBuffer()
        {
            // Resets every element to null, so a cell left unset in a row is written empty instead
            // of repeating the value from the same position on the previous page.
            Array.Clear(buffer, 0, buffer.Length);
        }
    }

    /// <summary>
    /// Parser callback target that lays out one table: the title row at topleft, then the header
    /// and data from the row below through exbuf.
    /// </summary>
    class JalvodexWorksheet : IParserTable, IRestParser
    {
        private RestExcelTag tag;
        private Excel.Range topleft;
        private XsdNamespaces namespaces;

        public JalvodexWorksheet(Excel.Range topleft, RestExcelTag tag, XsdNamespaces namespaces)
            : this(topleft, tag)
        {
            this.namespaces = namespaces;
        }

        public static readonly string TABLE_STYLE = "TableStyleMedium2";
        public static readonly string HEADER_STYLE = "JALVODEXHeaderStyle";
        private ExcelColumns excols = new ExcelColumns();
        private ExcelCellBuffer exbuf = new ExcelCellBuffer();

        /// <summary>
        /// Set from the table header; when false, FillTitleRow appends a limit note to the title.
        /// </summary>
        private bool unlimited = true;

        public JalvodexWorksheet(Excel.Range topleft, RestExcelTag tag)
        {
            this.topleft = topleft;
            this.tag = tag;
            CreateHeaderStyle();
        }

        /// <summary>
        /// Makes sure the workbook has the header style, looking it up in the Range's workbook when
        /// known and otherwise in the active one. When missing, the style is created with the fill
        /// colour of the table style's first row stripe, bold text and left alignment.
        /// </summary>
        private void CreateHeaderStyle()
        {
            Excel.Workbook wb = topleft?.Worksheet?.Parent;
            Excel.Workbook awb = Globals.ThisAddIn.ActiveWorkbook;
            if (awb != wb)
            {
                SimpleLogger.SimpleLog.Warning($"Workbook from Range and ActiveWorkbook are different ({wb?.Name ?? "null"} != {awb?.Name ?? "null"})");
            }
            if (wb != null) awb = wb;

            Excel.Style headerStyle;
            // Styles[name] throws when the style does not exist, so the catch block is the path
            // that creates it.
            try
            {
                headerStyle = awb.Styles[HEADER_STYLE];
            }
            catch
            {
                double headerColor = 0;
                Excel.TableStyleElement tableHeader = awb.TableStyles[TABLE_STYLE].TableStyleElements[Excel.XlTableStyleElementType.xlRowStripe1];
                headerColor = tableHeader.Interior.Color;
                headerStyle = awb.Styles.Add(HEADER_STYLE);
                // A failure while setting style properties is logged, and the style stays in the
                // workbook with whatever settings were applied.
                try
                {
                    headerStyle.Interior.Color = headerColor;
                    headerStyle.Font.Bold = true;
                    headerStyle.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
                }
                catch (Exception ex)
                {
                    SimpleLogger.SimpleLog.Log(ex);
                }
            }
        }

        /// <summary>
        /// Applies the header style across all columns but writes the text only into the first
        /// cell, e.g. "Report /date time /" when the data is not limited.
        /// </summary>
        private void FillTitleRow(string name, int columnCount)
        {
            Excel.Range titleRow = topleft.Resize[1, columnCount];
            titleRow.Style = HEADER_STYLE;
            DateTime dt = DateTime.Now;
            string limitInfo = unlimited ? "" : "Ierakstu skaits ierobežots";
            titleRow.Cells[1].Value = $"{name} /{dt.ToShortDateString()} {dt.ToShortTimeString()} {limitInfo}/";
        }

        public void AddHeader(JalvodexTableHeader tableHeader)
        {
            // Any value other than exactly "false" marks the data as limited.
            unlimited = "false".Equals(tableHeader.limited);
        }

        /// <summary>
        /// Hidden columns get -1 and no Excel column; visible ones get their position among the
        /// visible columns.
        /// </summary>
        public int AddColumn(JalvodexTableColumnMetadata columnMetadata)
        {
            if (columnMetadata.Visible)
            {
                return excols.AddExcelColumn(columnMetadata);
            }
            return -1;
        }
        /// <summary>
        /// One-time setup on the first row: the buffer starts one row below topleft, leaving room
        /// for the title row. An existing list object at that cell is cleared first. The set of
        /// columns must be complete by now, because the buffer size is fixed here.
        /// </summary>
        public void StartNewRow()
        {
            if (exbuf.Uninitialized)
            {
                Excel.Range startRange = topleft.Offset[1];
                {
                    var lo = startRange.ListObject;
                    if(lo != null)
                    {
                        lo.ClearTable();
                    }
                }
                FillTitleRow(tag.reportName, excols.Count);
                exbuf.Initialize(startRange, Config.PageSize, excols);
                exbuf.FillTableHeaders();
            }
        }
        public void AddDataField(JalvodexTableColumnMetadata columnMetadata, JalvodexFieldType type, string value)
        {
            // Do nothing with value, subject to discard
        }

        public void AddObject(JalvodexTableColumnMetadata columnMetadata)
        {
            if (columnMetadata.Visible)
            {
                // A format override is queued for the current row before its value is stored.
                if(columnMetadata.TryChangeExcelFormat(out ExcelType exceltype))
                {
                    exbuf.UpdateCellFormat(
                        columnMetadata.index, 
                        exceltype);
                }
                object objData = columnMetadata.GetExcelData();
                // Strings are cut to at most 32760 characters, below Excel's limit of 32767
                // characters per cell.
                if (objData is string str)
                {
                    objData = str.Substring(0, 
                        Math.Min(32760, 
                        str.Length));
                }

                exbuf.AddDataField(
                    columnMetadata.index,
                    objData);
            }
        }
        public void FinishRow()
        {
            exbuf.IncRow();
        }

        /// <summary>
        /// Parses the stream, with the parser calling back into this object for the header, columns
        /// and rows; when namespaces is null a different parser constructor is used.
        /// </summary>
        public async Task RetrieveFromStreamAsync(Stream stream, HttpWebRequestState state, CancellationToken ct)
        {
            SimpleLogger.LogWatch watch = new SimpleLogger.LogWatch();
            try
            {
                JalvodexTableParser tableParser = namespaces == null ?
                    new JalvodexTableParser(this, stream, state, true, true, true) :
                    new JalvodexTableParser(this, stream, state, namespaces);

                await tableParser.ParseXMLAsync(ct);
                // Runs only when there is a visible column. StartNewRow writes the title and
                // header even if no data row arrived, then the last partial page is flushed before
                // the list object is created over all rows.
                if (excols.Count > 0)
                {
                    StartNewRow();
                    exbuf.Flush();
                    exbuf.AddListObject(tag);
                }
            }
            finally
            {
                // The timing is logged whether parsing succeeds or throws.
                watch.Log("Retrieve from stream table \"" + tag.reportName + "\"");
            }
        }

        public async Task RetrieveFromFileAsync(string filePath)
        {
            using (FileStream filestream = File.OpenRead(filePath))
            {
                // A local file is read with no request state and no cancellation.
                await RetrieveFromStreamAsync(filestream, null, CancellationToken.None);
            }
        }

        public async Task RetrieveFromQueryAsync(RestConn conn, HttpWebRequestState state, CancellationToken ct)
        {
            // Sets RetrieveFromStreamAsync as the state's async stream handler before the request
            // is performed.
            state.streamProcAsync = new StreamProcHandlerAsync(this.RetrieveFromStreamAsync);
            await conn.PerformAsync(state, ct);
        }

    }
}
