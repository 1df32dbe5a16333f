/*
 * Turns a report-list response into JalvodexLink objects, one per row, and hands each to a
 * callback. JalvodexReports only starts parsing from a stream, file or query, while
 * JalvodexReportsParser acts as both the parser and its own IParserTable. AddColumn maps five
 * known column names to indices 1 to 5 and every other name to 0, and AddObject uses that index to
 * fill the current link. For each row, StartNewRow creates a fresh link, AddObject fills it and
 * FinishRow passes it to the callback.
 */
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTXsd;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace RestExcelAddIn.RESTParsers
{
    public class JalvodexReports : IRestParser
    {
        private AddLinkDelegate addLink;

        public JalvodexReports(AddLinkDelegate addLink)
	    {
            this.addLink = addLink;
	    }

        public async System.Threading.Tasks.Task RetrieveFromStreamAsync(System.IO.Stream stream, RestExcelAddIn.RESTConn.HttpWebRequestState state, System.Threading.CancellationToken ct) {
            JalvodexReportsParser parser = new JalvodexReportsParser(addLink, stream, state);
            await parser.ParseXMLAsync(ct);
        }
        
        /// <summary>
        /// The file is parsed without request state or cancellation, and it is closed when parsing
        /// ends.
        /// </summary>
        public async System.Threading.Tasks.Task RetrieveFromFileAsync(string filePath) {
            using (System.IO.FileStream fileStream = System.IO.File.OpenRead(filePath)) {
                await RetrieveFromStreamAsync(fileStream, null, System.Threading.CancellationToken.None);
            }
        }

        /// <summary>
        /// Registers RetrieveFromStreamAsync as the state's stream handler, then performs the query
        /// through conn.
        /// </summary>
        public async System.Threading.Tasks.Task RetrieveFromQueryAsync(RestExcelAddIn.RESTConn.RestConn conn, RestExcelAddIn.RESTConn.HttpWebRequestState state, System.Threading.CancellationToken ct) {
            state.streamProcAsync = new RestExcelAddIn.RESTConn.StreamProcHandlerAsync(RetrieveFromStreamAsync);
            await conn.PerformAsync(state, ct);
        }

    }
    public class JalvodexLink
    {
        public JalvodexPkHRef sk_reg_id_view { get; set; }
        public string sk_nosauk { get; set; }
        public JalvodexPkHRef sk_reg_id_wadl { get; set; }
        public JalvodexPkHRef sk_pk_skati { get; set; }
        public JalvodexPkHRef sk_pk_firma { get; set; }
        public string sk_frm_nosauk { get; set; }
        public bool isUnlimited { get; set; }
        public bool isTitle { get; set; }
        /// <summary>
        /// Builds the WADL path from the view reference's object name; for example, "X" gives
        /// "/rest/X/X.wadl". Returns null when the name is null or empty.
        /// </summary>
        public string GetWadlFromView()
        {
            if (!string.IsNullOrEmpty(sk_reg_id_view.objectName))
            {
                return string.Format("/rest/{0}/{0}.wadl", sk_reg_id_view.objectName);
            }
            return null;
        }
        /// <summary>
        /// Every reference starts empty and every name starts as "", so fields a row does not
        /// supply keep non-null defaults. Both flags start as true.
        /// </summary>
        public JalvodexLink()
        {
            this.sk_reg_id_view = new JalvodexPkHRef(null);
            this.sk_nosauk = "";
            this.sk_reg_id_wadl = new JalvodexPkHRef(null);
            this.sk_pk_skati = new JalvodexPkHRef(null);
            this.sk_pk_firma = new JalvodexPkHRef(null);
            this.sk_frm_nosauk = "";
            this.isUnlimited = true;
            this.isTitle = true;
        }

        public int orgPk
        {
            get { return sk_pk_firma.pk; }
        }
        public string orgName
        {
            get { return sk_frm_nosauk; }
        }
        public int reportPk
        {
            get { return sk_pk_skati.pk; }
        }
        public string reportName
        {
            get { return sk_nosauk; }
        }
        public string wadlQuery
        {
            get { return sk_reg_id_wadl.HRef; }
        }
        public string viewQuery
        {
            get { return sk_reg_id_view.HRef; }
        }
    }

    class JalvodexReportsParser : JalvodexTableParser, IParserTable
    {
        private AddLinkDelegate addLink;
        private JalvodexLink link;

        /// <summary>
        /// All three flags are false: schemaLocation is not split, no XSD files are read, and
        /// column types are resolved lazily.
        /// </summary>
        public JalvodexReportsParser(AddLinkDelegate addLink, System.IO.Stream stream, HttpWebRequestState requestState)
                                    : base(stream, requestState, false, false, false)
        {
            // The base constructor used here takes no table, so the parser registers itself as the
            // table that receives the callbacks.
            this.Table = this;
            this.addLink = addLink;
        }

        #region IParser Members

        public void AddHeader(JalvodexTableHeader tableHeader)
        {
        }

        /// <summary>
        /// The returned number becomes the column's index and is read back in AddObject; 0 marks a
        /// column whose values are ignored.
        /// </summary>
        public int AddColumn(JalvodexTableColumnMetadata columnMetadata)
        {
            switch (columnMetadata.name)
            {
                case "SK.PK_FIRMA": return 1;
                case "SK.FRM.NOSAUK": return 2;
                case "SK.PK_SKATI": return 3;
                case "SK.REG_ID": return 4;
                case "SK.NOSAUK": return 5;
                default: return 0;
            }
        }

        public void StartNewRow()
        {
            link = new JalvodexLink();
        }

        public void AddDataField(JalvodexTableColumnMetadata columnMetadata, JalvodexFieldType type, string value)
        {
        }

        public void AddObject(JalvodexTableColumnMetadata columnMetadata)
        {
            switch (columnMetadata.index)
            {
                case 1: link.sk_pk_firma = (XsdHref)columnMetadata.Data; break;
                case 2: link.sk_frm_nosauk = (string)columnMetadata.Data; break;
                case 3: link.sk_pk_skati = (XsdHref)columnMetadata.Data; break;
                // This one column supplies both the view reference and the WADL reference.
                case 4:
                    link.sk_reg_id_view = ((XsdViewLink)columnMetadata.Data).View;
                    link.sk_reg_id_wadl = ((XsdViewLink)columnMetadata.Data).Wadl;
                    break;
                case 5: link.sk_nosauk = (string)columnMetadata.Data; break;
                default: break;
            }
        }
        /// <summary>
        /// After the link is handed over it is cleared, so each row needs StartNewRow before its
        /// values arrive.
        /// </summary>
        public void FinishRow()
        {
            addLink.Invoke(link);
            link = null;
        }
        #endregion
    }
}
