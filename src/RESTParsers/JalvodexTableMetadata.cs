/*
 * Reads only the header of a REST collection response: the XML namespaces and XSD locations
 * announced on the collection element. JalvodexMetadataParser splits schema locations but leaves
 * the column and row hooks empty, so columns and rows are skipped. JalvodexTableMetadata receives
 * the header through AddHeader and ignores every other callback.
 */
using RestExcelAddIn.RESTConn;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Serialization;
using RestExcelAddIn.RESTXsd;

namespace RestExcelAddIn.RESTParsers
{
    internal class JalvodexMetadataParser : JalvodexTableParser
    {
        /// <summary>
        /// Flags: split schemaLocation, but neither read XSD files nor resolve types against them.
        /// </summary>
        public JalvodexMetadataParser(RestExcelAddIn.RESTParsers.IParserTable table, System.IO.Stream stream, RestExcelAddIn.RESTConn.HttpWebRequestState state) : base(table, stream, state, true, false, false) {
        }

        protected override void AddColumn(RestExcelAddIn.RESTParsers.ElementInfo ei) {
        }

        protected override void StartRow(RestExcelAddIn.RESTParsers.ElementInfo ei) {
        }

        protected override void PushRowElement(RestExcelAddIn.RESTParsers.ElementInfo ei) {
        }

        protected override void PopRowElement(RestExcelAddIn.RESTParsers.ElementInfo ei) {
        }

        protected override void EndRow(RestExcelAddIn.RESTParsers.ElementInfo ei) {
        }
    }
    /// <summary>
    /// namespaces and xsdLocations stay null until the parser has passed a header.
    /// </summary>
    public class JalvodexTableMetadata : IParserTable, IRestParser {
        public RestExcelAddIn.RESTXsd.XsdNamespaces namespaces { get; set; }
        public RestExcelAddIn.RESTXsd.XsdLocations xsdLocations { get; set; }

        public JalvodexTableMetadata() {
        }

        public async System.Threading.Tasks.Task RetrieveFromStreamAsync(System.IO.Stream stream, RestExcelAddIn.RESTConn.HttpWebRequestState state, System.Threading.CancellationToken ct) {
            JalvodexMetadataParser parser = new JalvodexMetadataParser(this, stream, state);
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

        /// <summary>
        /// Called by the parser when the page element closes; it copies the namespaces and XSD
        /// locations gathered from the collection element.
        /// </summary>
        public void AddHeader(JalvodexTableHeader tableHeader) {
            namespaces = tableHeader.namespaces;
            xsdLocations = tableHeader.xsdLocations;
        }

        /// <summary>
        /// Returns -1 because no columns are kept.
        /// </summary>
        public int AddColumn(JalvodexTableColumnMetadata columnMetadata) {
            return -1;
        }

        public void StartNewRow() {
        }

        public void AddDataField(JalvodexTableColumnMetadata columnMetadata, JalvodexFieldType type, string value) {
        }

        public void AddObject(JalvodexTableColumnMetadata columnMetadata) {
        }

        public void FinishRow() {
        }
    }
}
