/*
 * Parses a REST collection XML response and reports it to an IParserTable. Elements of the
 * resource fill a header. Each column description under the metadata element becomes a
 * JalvodexTableColumnMetadata that gets an XSD type, is added to the table and is indexed by its
 * dotted name in a ColumnDict tree. Each row or error element is walked with a stack against that
 * tree, so every column value is parsed and sent with AddObject. Rows match only columns already
 * added, so the metadata must precede them. When a request state exists, rows are counted for
 * progress and the row limit.
 */
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTXsd;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Serialization;


namespace RestExcelAddIn.RESTParsers
{
    /// <summary>
    /// Parser error that carries a message, optionally built from a format string with two
    /// arguments.
    /// </summary>
    public class TableParserException : SAXParserException {
        public TableParserException(string message) : base(message) {
        }
        public TableParserException(string format, object arg0, object arg1) : base(string.Format(format, arg0, arg1)) {
        }
    }

    /// <summary>
    /// Header values taken from the resource and page elements; count and limited stay as text.
    /// </summary>
    public class JalvodexTableHeader
    {
        public string description { get; set; }
        public string title { get; set; }
        public XsdNamespaces namespaces { get; set; }
        public XsdLocations xsdLocations { get; set; }
        public string count { get; set; }
        public string limited { get; set; }
    }

    public class JalvodexTableColumnMetadata
    {
        /// <summary>
        /// _width holds the parsed width, and _jalvodexColumnType holds the enum decoded from the
        /// columntype text.
        /// </summary>
        private int _width;
        private string _columntype;
        private JalvodexColumnType _jalvodexColumnType;
        private object data;

        public int index { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string prefix { get; set; }

        public string width
        {
            get { return _width.ToString(); }
            // Text that is not an integer gives width 0, which makes the column invisible. For
            // example, "120" gives 120, while "" or "auto" gives 0.
            set
            {
                if (!int.TryParse(value, out _width))
                {
                    _width = 0;
                }
            }
        }

        public int Width
        {
            get { return _width; }
        }

        public string columntype
        {
            get { return _columntype; }
            // Keeps the raw text and also decodes it; any value other than code, key or counter,
            // including an empty one, means Regular.
            set
            {
                _columntype = value;

                switch (_columntype)
                {
                    case "code": _jalvodexColumnType = JalvodexColumnType.Code; break;
                    case "key": _jalvodexColumnType = JalvodexColumnType.Key; break;
                    case "counter": _jalvodexColumnType = JalvodexColumnType.Counter; break;
                    default: _jalvodexColumnType = JalvodexColumnType.Regular; break;
                }
            }
        }

        public string format { get; set; }
        public string unit { get; set; }

        public string type { get; set; }

        public JalvodexColumnType ColumnType
        {
            get { return _jalvodexColumnType; }
        }



        public XsdType xsdType { get; set; }

        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Complex and simple types get their .NET type from different XsdType methods, so xsdType
        /// must be set first.
        /// </summary>
        public Type DataType
        {
            get
            {
                if (xsdType.IsComplex)
                {
                    return xsdType.ValueTypeComplex();
                }

                return xsdType.ValueTypeExt(true);
            }
        }

        /// <summary>
        /// A missing value stays null instead of being parsed.
        /// </summary>
        public void ParseSimple(string value)
        {
            data = value != null ? xsdType.ParseSimple(value, true) : null;
        }

        /// <summary>
        /// data is passed by reference, so the type can fill the object started by InitDataObject
        /// with each child name and value.
        /// </summary>
        public void ParseComplex(string parent, string name, string value)
        {
            xsdType.ParseComplex(ref data, parent, name, value);
        }

        /// <summary>
        /// Resets through the property setters, so the width becomes 0 and the column type becomes
        /// Regular.
        /// </summary>
        public void Clear()
        {
            index = -1;
            name = "";
            description = "";
            prefix = "";
            width = "";
            columntype = "";
            format = "";
            unit = "";
            type = "";
            xsdType = null;
            data = null;
        }

        public JalvodexTableColumnMetadata()
        {
            Clear();
        }

        /// <summary>
        /// Prefix "P" and description "D" give "P.D"; with no prefix the description alone is used.
        /// This differs from name, which the parser uses to match row elements.
        /// </summary>
        public string columnName
        {
            get
            {
                if (string.IsNullOrEmpty(prefix))
                {
                    return description;
                }
                return prefix + "." + description;
            }
        }

        public bool Visible { get { return _width != 0; } }

        public object GetInstance()
        {
            if (xsdType == null)
            {
                return null;
            }
            return xsdType.GetInstance();
        }

        private double To1900ForExcel(DateTime DT)
        {
            // dates before 01.03.1900 are 1 day less in Excel
            if (DT.Ticks < 599317056000000000L)
            {
                return DT.ToOADate() - 1.0;
            }
            return DT.ToOADate();
        }

        /// <summary>
        /// Complex values are first reduced to their Excel form; date and dateTime values then
        /// become OLE Automation numbers through To1900ForExcel.
        /// </summary>
        public object GetExcelData()
        {
            object excelData;

            if (xsdType.IsComplex)
            {
                excelData = ((ComplexXsdType)data).GetExcelData();
            }
            else
            {
                excelData = data;
            }
            if (excelData != null)
            {
                if (xsdType.DefType == XsdDefType.date || xsdType.DefType == XsdDefType.dateTime)
                {
                    return To1900ForExcel((DateTime)excelData);
                }
            }
            return excelData;
        }

        /// <summary>
        /// Only complex values can report a format change. For simple types the Excel type is still
        /// output, but false is returned.
        /// </summary>
        public bool TryChangeExcelFormat(out ExcelType exceltype)
        {
            if (xsdType.IsComplex)
            {
                return ((ComplexXsdType)data).TryChangeExcelFormat(out exceltype);
            }

            exceltype = xsdType.ExcelTypeExt(true);
            return false;
        }

        /// <summary>
        /// A key column yields the reference's HRef text rather than the object itself; this check
        /// uses the raw columntype text.
        /// </summary>
        public object GetTableData()
        {
            if (columntype == "key")
            {
                return ((XsdHref)data).HRef;
            }
            if (xsdType.IsComplex)
            {
                return ((ComplexXsdType)data).GetTableData();
            }

            return data;
        }
        public void InitDataObject()
        {
            data = GetInstance();
        }
    }
    internal class JalvodexTableParser : SAXParser
    {
        /// <summary>
        /// table receives all callbacks, and columnMetadata is the column currently being described
        /// or filled.
        /// </summary>
        private IParserTable table;
        private JalvodexTableColumnMetadata columnMetadata;

        /// <summary>
        /// leafDict is the ColumnDict node reached by the open row elements. leafStack holds, from
        /// the row down, either the ColumnDict matched by each open element or the ElementInfo of
        /// an element that matched none. IsDataColumn means the open element is a column value.
        /// IsDuplicateField means it is a DuplicateField node whose children have not yet matched a
        /// sub-column.
        /// </summary>
        private ColumnDict leafDict;
        private string uriXmlns, uriXsi, uriXsd, xsiSchemaLocation;

        private ColumnDict columnDict = new ColumnDict("root", false);
        private Stack leafStack = new Stack();
        private JalvodexTableHeader tableHeader = new JalvodexTableHeader();
        private XsdNamespaces namespaces = new XsdNamespaces();
        private XsdLocations xsdLocations = new XsdLocations();
        private bool IsPage,
                    IsDataRow,
                    IsDataColumn,
                    IsDuplicateField;
        private bool splitXsdLocations, readXsdFiles, resolveWithXsd;

        public JalvodexTableParser(RestExcelAddIn.RESTParsers.IParserTable table, System.IO.Stream stream, RestExcelAddIn.RESTConn.HttpWebRequestState requestState, bool splitXsdLocations, bool readXsdFiles, bool resolveWithXsd)
            : this(stream, requestState, splitXsdLocations, readXsdFiles, resolveWithXsd)
        {
            this.table = table;
        }
        /// <summary>
        /// With namespaces supplied, no locations are split or read, but types are resolved against
        /// these namespaces.
        /// </summary>
        public JalvodexTableParser(RestExcelAddIn.RESTParsers.IParserTable table, System.IO.Stream stream, RestExcelAddIn.RESTConn.HttpWebRequestState requestState, XsdNamespaces namespaces)
            : this(stream, requestState, false, false, true)
        {
            this.table = table;
            this.namespaces = namespaces;
        }
        public JalvodexTableParser(System.IO.Stream stream, RestExcelAddIn.RESTConn.HttpWebRequestState requestState, bool splitXsdLocations, bool readXsdFiles, bool resolveWithXsd)
            : base(stream, requestState, true)
        {
            this.splitXsdLocations = splitXsdLocations;
            this.readXsdFiles = readXsdFiles;
            this.resolveWithXsd = resolveWithXsd;

            if (requestState != null)
            {
                requestState.rowsParsed = 0;
            }
            // The element handlers below tell these three paths apart by activePath 0, 1 and 2.
            path.AddPathHandler("/resource");
            path.AddPathHandler("/resource/collection");
            path.AddPathHandler("/resource/collection/metadata");

            if (splitXsdLocations)
            {
                // The names are taken from the reader's name table, so UpdateXSDAsync can compare
                // attribute namespaces and names by reference.
                uriXmlns = reader.NameTable.Get("http://www.w3.org/2000/xmlns/");
                uriXsi = reader.NameTable.Add("http://www.w3.org/2001/XMLSchema-instance");
                xsiSchemaLocation = reader.NameTable.Add("schemaLocation");
                uriXsd = "http://www.w3.org/2001/XMLSchema";
            }
        }


        public IParserTable Table
        {
            set
            {
                table = value;
            }
        }

        public async System.Threading.Tasks.Task ParseXMLAsync(System.Threading.CancellationToken ct) {
            // MaxRows is reported only when ParseAsync returns true. Processing is reported
            // afterwards whenever a progress callback exists.
            if (await base.ParseAsync(ct) && requestState != null && requestState.progressEvent != null) {
                requestState.progressEvent(ProgressState.MaxRows, requestState);
            }

            if (requestState != null && requestState.progressEvent != null) {
                requestState.progressEvent(ProgressState.Processing, requestState);
            }
        }
        protected override async System.Threading.Tasks.Task UpdateXSDAsync(ElementInfo elementInfo, int activePath) {
            Attributes attrs = elementInfo.Attrs;

            String xsdLocationsAttrVal = "";

            // xmlns declarations become namespace entries, marked as default when they point at
            // the XML Schema namespace. The xsi:schemaLocation value is kept for splitting.
            foreach (KeyValuePair<String, AttributeInfo> entry in attrs) {
                if (((Object)entry.Value.NamespaceURI) == ((Object)uriXmlns)) {
                    bool isDefault = this.uriXsd.Equals(entry.Value.Value);
                    namespaces.Add(entry.Key, new XsdSchema(entry.Value.Value, isDefault)); // we receive xmlns:ns9="http://www.w3.org/2001/XMLSchema"...
                }
                else if (((Object)entry.Value.NamespaceURI) == ((Object)uriXsi) && ((Object)entry.Value.LocalName) == ((Object)xsiSchemaLocation)) {
                    xsdLocationsAttrVal = entry.Value.Value;
                }
            }

            // The value alternates namespace and location, so items are read in pairs; a trailing
            // unpaired item, or an empty value, adds nothing. Each location is resolved against
            // the request URI, which needs requestState, and is cut to start at /rest. For
            // example, the resolved path "/app/rest/v/a.xsd" is stored as "/rest/v/a.xsd".
            String[] xsdLocationsAttrValSplit = xsdLocationsAttrVal.Split(' ');
            int idx = 0;
            while (idx < xsdLocationsAttrValSplit.Length - 1) {
                String name = xsdLocationsAttrValSplit[idx++];      // we receive xsi:schemaLocation as pairs of namespace and relative xsd location
                String href = new Uri(requestState.request.RequestUri, xsdLocationsAttrValSplit[idx++]).PathAndQuery;
                href = href.Substring(href.IndexOf("/rest"), href.Length - href.IndexOf("/rest"));
                xsdLocations.Add(name, href);
            }

            // Each namespace whose Name is a key in xsdLocations gets that location attached.
            foreach (KeyValuePair<String, XsdSchema> entry in namespaces) {
                String location;
                if (xsdLocations.TryGetValue(entry.Value.Name, out location)) {
                    entry.Value.Location = location;
                }
            }

            tableHeader.namespaces = namespaces;
            tableHeader.xsdLocations = xsdLocations;

            // XSD files are fetched only when reading is enabled, using requestState.orgPk and the
            // state's cancellation source.
            if (readXsdFiles) {
                await RestClient.ReadXsd(requestState.orgPk, xsdLocations, requestState.progressEvent, requestState.cts);
            }
        }
        protected override void HandleStartElement(ElementInfo elementInfo, int activePath)
        {
            switch (activePath)
            {
                // Direct children of the resource element. collection sets the base class
                // needUpdateXSD flag to splitXsdLocations.
                case 0:
                    switch (elementInfo.Name)
                    {
                        case "description":
                            tableHeader.description = elementInfo.Value;
                            break;
                        case "title":
                            tableHeader.title = elementInfo.Value;
                            break;
                        case "collection":
                            this.needUpdateXSD = splitXsdLocations;
                            break;
                    }
                    break;
                // row and error elements both begin a row. Any other element here is row content,
                // which PushRowElement ignores outside a row.
                case 1:
                    switch (elementInfo.Name)
                    {
                        case "metadata":
                            break;
                        case "row":
                            this.StartRow(elementInfo);
                            break;
                        case "error":
                            this.StartRow(elementInfo);
                            break;
                        default:
                            this.PushRowElement(elementInfo);
                            break;
                    }
                    break;
                // A column element starts fresh metadata that the following child elements fill;
                // count and limited are kept only inside a page element.
                case 2:
                    switch (elementInfo.Name)
                    {
                        case "column":
                            columnMetadata = new JalvodexTableColumnMetadata();
                            break;
                        case "name":
                            columnMetadata.name = elementInfo.Value;
                            break;
                        case "description":
                            columnMetadata.description = elementInfo.Value;
                            break;
                        case "prefix":
                            columnMetadata.prefix = elementInfo.Value;
                            break;
                        case "width":
                            columnMetadata.width = elementInfo.Value;
                            break;
                        case "format":
                            columnMetadata.format = elementInfo.Value;
                            break;
                        case "type":
                            columnMetadata.type = elementInfo.Value;
                            break;
                        case "columntype":
                            columnMetadata.columntype = elementInfo.Value;
                            break;
                        case "unit":
                            columnMetadata.unit = elementInfo.Value;
                            break;
                        case "page":
                            this.IsPage = true;
                            break;
                        case "count":
                            if (this.IsPage)
                            {
                                tableHeader.count = elementInfo.Value;
                            }
                            break;
                        case "limited":
                            if (this.IsPage)
                            {
                                tableHeader.limited = elementInfo.Value;
                            }
                            break;
                    }
                    break;
            }
        }

        protected override void HandleEndElement(ElementInfo elementInfo, int activePath)
        {
            switch (activePath)
            {
                case 1:
                    switch (elementInfo.Name)
                    {
                        case "metadata":
                            break;
                        case "row":
                        case "error":
                            this.EndRow(elementInfo);
                            break;
                        default:
                            this.PopRowElement(elementInfo);
                            break;
                    }
                    break;
                case 2:
                    switch (elementInfo.Name)
                    {
                        case "column":
                            this.AddColumn(elementInfo);
                            break;
                        // The header, with any namespaces gathered so far, is passed to the table
                        // when the page element closes.
                        case "page":
                            this.IsPage = false;
                            this.table.AddHeader(tableHeader);
                            break;
                    }
                    break;
            }
        }

        protected virtual void AddColumn(ElementInfo ei)
        {
            // Full resolution needs requestState for its orgPk and the namespaces gathered
            // earlier. Otherwise the type is resolved lazily from its name alone.
            if (resolveWithXsd)
            {
                columnMetadata.xsdType = RestXsd.ResolveType(requestState.orgPk, namespaces, columnMetadata.type);
            }
            else
            {
                columnMetadata.xsdType = RestXsd.ResolveLazyType(columnMetadata.type);
            }
            // The table's index is stored before the metadata enters the tree, so row values can
            // later be placed by that index.
            columnMetadata.index = table.AddColumn(columnMetadata);
            columnDict.AddColumn(columnMetadata.name, columnMetadata);
            // The metadata object is now referenced by the tree, so the field is cleared before
            // the next column.
            columnMetadata = null;
        }

        protected virtual void StartRow(ElementInfo ei)
        {
            // Each row walk restarts at the root, with a stack holding only the root.
            IsDataRow = true;
            leafDict = columnDict;
            leafStack.Clear();
            leafStack.Push(columnDict);
            table.StartNewRow();
        }

        protected virtual void PushRowElement(ElementInfo ei)
        {
            if (!IsDataRow)
            {
                return;
            }

            ColumnDict dict = null;
            bool dictExists = false;

            // Children are looked up in the tree only outside a column value, or inside a
            // DuplicateField value. If such a value's child matches a sub-column, the element
            // stops being a value and the walk descends.
            if (!IsDataColumn || IsDuplicateField)
            {
                dictExists = leafDict.TryGetValue(ei.Name, out dict);
                if (IsDataColumn && IsDuplicateField)
                {
                    IsDataColumn = !dictExists;
                    IsDuplicateField = !dictExists;
                }
            }

            // A matched element moves leafDict down one level. If the node carries a column, a
            // simple value is parsed from the element text now, while a complex value is created
            // empty and filled by its children.
            if (!IsDataColumn && dictExists)
            {
                leafDict = dict;
                IsDataColumn = dict.HasColumn;
                if (IsDataColumn)
                {
                    columnMetadata = dict.Column;
                    table.AddDataField(columnMetadata, JalvodexFieldType.General, ei.Value);
                    if (columnMetadata.xsdType.IsComplex)
                    {
                        columnMetadata.InitDataObject();
                    }
                    else
                    {
                        columnMetadata.ParseSimple(ei.Value);
                    }
                }

                leafStack.Push(dict);
                IsDuplicateField = dict.IsDuplicateField;
            }
            else
            {
                // Unmatched elements are pushed as ElementInfo. Inside a complex value, each child
                // is passed to ParseComplex with the enclosing unmatched element's name as parent,
                // or null when the direct parent is the column itself. For example, column C with
                // child x gives parent null, and x's child y gives parent "x".
                object obj = leafStack.Peek();
                if (IsDataColumn)
                {
                    string parent = obj is ElementInfo ? ((ElementInfo)obj).Name : null;
                    table.AddDataField(columnMetadata, JalvodexFieldType.Child, ei.Value);
                    columnMetadata.ParseComplex(parent, ei.Name, ei.Value);
                }
                leafStack.Push(ei);
            }
        }

        protected virtual void PopRowElement(ElementInfo ei)
        {
            if (!IsDataRow)
            {
                return;
            }

            // Stack enumeration starts at the top, so First is the element being closed.
            object toppedLeaf = leafStack.Cast<object>().First();
            if ((toppedLeaf is ColumnDict) && ((ColumnDict)toppedLeaf).HasColumn)
            {
                ColumnDict dict = (ColumnDict)toppedLeaf;
                // A DuplicateField value is sent only if no child matched a sub-column. For
                // example, with columns "A" and "A.B", <A>t</A> sends A, but <A><B>u</B></A> sends
                // only B.
                if (dict.IsDuplicateField)
                {
                    if (IsDuplicateField)
                    {
                        table.AddObject(dict.Column);
                        IsDuplicateField = false;
                    }
                }
                else
                {
                    table.AddObject(dict.Column);
                }
            }

            // After popping, the new top decides where lookup continues; an ElementInfo on top
            // leaves leafDict and IsDataColumn unchanged.
            leafStack.Pop();
            toppedLeaf = leafStack.Cast<object>().First();
            if (toppedLeaf is ColumnDict)
            {
                leafDict = (ColumnDict)toppedLeaf;
                IsDataColumn = leafDict.HasColumn;
            }
        }

        protected virtual void EndRow(ElementInfo ei)
        {
            // Rows are counted only when a request state exists, and progress is reported on every
            // ROWS_INCREMENT-th row.
            IsDataRow = false;
            table.FinishRow();

            if (requestState == null) return;

            requestState.rowsParsed++;
            if (requestState.rowsParsed % HttpWebRequestState.ROWS_INCREMENT == 0 && requestState.progressEvent != null)
            {
                requestState.progressEvent(ProgressState.Processing, requestState);
            }
            // Sets the base class flag once the count reaches maxRows; for example, with maxRows
            // 100 it is set after the hundredth row.
            maxRowsReached = requestState.rowsParsed >= requestState.maxRows;
        }
    }
}
