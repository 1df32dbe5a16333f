/*
 * Holds a parsed REST collection as a DataTable that JalvodexTableParser fills through the
 * IParserTable callbacks. AddHeader names the table, and AddColumn adds one JALVODEXDataColumn per
 * metadata entry while remembering the key and code columns. StartNewRow, AddObject and FinishRow
 * then build and append each row. The constructor chosen decides how the parser handles XSD: if
 * namespaces are supplied it uses them, and otherwise the three flags are passed on.
 */
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTXsd;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace RestExcelAddIn.RESTParsers
{
    [DesignerCategory("")]
    public class JALVODEXDataColumn : DataColumn
    {
        private JalvodexTableColumnMetadata columnMetadata;

        /// <summary>
        /// The DataColumn name comes from columnName, which is the prefix and description joined by
        /// a dot, while the caption is the plain description.
        /// </summary>
        public JALVODEXDataColumn(JalvodexTableColumnMetadata columnMetadata) : base(columnMetadata.columnName, columnMetadata.DataType)
        {
            this.columnMetadata = columnMetadata;
            this.Caption = columnMetadata.description;
        }
        public JalvodexColumnType ColumnType
        {
            get { return columnMetadata.ColumnType; }
        }
        public int Width
        {
            get { return columnMetadata.Width; }
        }
        public bool Visible
        {
            get { return columnMetadata.Visible; }
        }
        /// <summary>
        /// Integral values without a lookup and decimal values align right; everything else,
        /// including integral values that have a lookup, aligns left.
        /// </summary>
        public JALVODEXDataColumnAlign Alignment
        {
            get
            {
                if ((XsdType.IsIntegralType(columnMetadata.xsdType.SysType) && !columnMetadata.xsdType.HasLookup) || XsdType.IsDecimalType(columnMetadata.xsdType.SysType))
                {
                    return JALVODEXDataColumnAlign.Right;
                }
                return JALVODEXDataColumnAlign.Left;
            }
        }
    }

    public class JalvodexTable : DataTable, IParserTable, IRestParser
    {
        public const string defNS = "def";
        private DataRow row;
        private JALVODEXDataColumn keyColumn;
        private JALVODEXDataColumn codeColumn;
        private bool splitXsdLocations;
        private bool readXsdFiles;
        private bool resolveWithXsd;
        private XsdNamespaces namespaces;

        /// <summary>
        /// Splits schema locations, reads XSD files and resolves types through the XSD.
        /// </summary>
        public JalvodexTable() : this(true, true, true)
        {
        }
        /// <summary>
        /// The namespaces come from outside, so nothing is split or read, but types are still
        /// resolved against them.
        /// </summary>
        public JalvodexTable(XsdNamespaces namespaces) : this(false, false, true)
        {
            this.namespaces = namespaces;
        }

        public JalvodexTable(bool splitXsdLocations, bool readXsdFiles, bool resolveWithXsd)
        {
            this.splitXsdLocations = splitXsdLocations;
            this.readXsdFiles = readXsdFiles;
            this.resolveWithXsd = resolveWithXsd;
        }
        /// <summary>
        /// Returns null when no column was declared with column type key.
        /// </summary>
        public object GetKey(DataRow row)
        {
            if (keyColumn != null)
            {
                return row[keyColumn.Ordinal];
            }
            return null;
        }

        public object GetKey(int index)
        {
            return GetKey(Rows[index]);
        }
        public object GetCode(DataRow row)
        {
            if (codeColumn != null)
            {
                return row[codeColumn.Ordinal];
            }
            return null;
        }
        public object GetCode(int index)
        {
            return GetCode(Rows[index]);
        }

        /// <summary>
        /// A column counts as visible when its width is not zero.
        /// </summary>
        public bool ExistsVisibleColumn()
        {
            foreach (JALVODEXDataColumn column in Columns)
            {
                if (column.Visible)
                {
                    return true;
                }
            }
            return false;
        }
        public async System.Threading.Tasks.Task RetrieveFromStreamAsync(System.IO.Stream stream, RestExcelAddIn.RESTConn.HttpWebRequestState state, System.Threading.CancellationToken ct) {
            JalvodexTableParser parser;
            // Supplied namespaces take priority over the three flags.
            if (namespaces != null) {
                parser = new JalvodexTableParser(this, stream, state, namespaces);
            }
            else {
                parser = new JalvodexTableParser(this, stream, state, splitXsdLocations, readXsdFiles, resolveWithXsd);
            }
            await parser.ParseXMLAsync(ct);
        }
        
        public async System.Threading.Tasks.Task RetrieveFromFileAsync(string filePath) {
            using (System.IO.FileStream fileStream = System.IO.File.OpenRead(filePath)) {
                await RetrieveFromStreamAsync(fileStream, null, System.Threading.CancellationToken.None);
            }
        }

        public async System.Threading.Tasks.Task RetrieveFromQueryAsync(RestExcelAddIn.RESTConn.RestConn conn, RestExcelAddIn.RESTConn.HttpWebRequestState state, System.Threading.CancellationToken ct) {
            state.streamProcAsync = new RestExcelAddIn.RESTConn.StreamProcHandlerAsync(RetrieveFromStreamAsync);
            await conn.PerformAsync(state, ct);
        }
        #region IParser Members

        public void AddHeader(JalvodexTableHeader tableHeader)
        {
            TableName = tableHeader.title;
        }

        /// <summary>
        /// The returned ordinal is stored as the metadata index and is used as the row slot in
        /// AddObject. If several columns are marked key or code, the last one wins. A name already
        /// present makes Columns.Add throw DuplicateNameException, and -1 is returned instead of
        /// adding the column.
        /// </summary>
        public int AddColumn(JalvodexTableColumnMetadata columnMetadata)
        {
            try
            {
                JALVODEXDataColumn column = new JALVODEXDataColumn(columnMetadata);
                Columns.Add(column);
                switch (column.ColumnType)
                {
                    case JalvodexColumnType.Key: keyColumn = column; break;
                    case JalvodexColumnType.Code: codeColumn = column; break;
                }

                return Columns.IndexOf(column);
            }
            catch (DuplicateNameException)
            {
                return -1;
            }
        }

        public void StartNewRow()
        {
            row = NewRow();
        }

        public void AddDataField(JalvodexTableColumnMetadata columnMetadata, JalvodexFieldType type, string value)
        {
        }

        /// <summary>
        /// Null table data is stored as DBNull.Value, which is the DataRow form of a missing value.
        /// </summary>
        public void AddObject(JalvodexTableColumnMetadata columnMetadata)
        {
            Object obj = columnMetadata.GetTableData();
            row[columnMetadata.index] = obj == null ? DBNull.Value : obj;
        }

        /// <summary>
        /// Appends the row created by the last StartNewRow, so the two calls must pair up for each
        /// row.
        /// </summary>
        public void FinishRow()
        {
            Rows.Add(row);
        }
        #endregion
    }
}
