/*
 * Reads an XML Schema from a response stream and adds each top-level simple type to the shared
 * XsdTypes collection under its name, ignoring complex types and other items.
 * RetrieveFromQueryAsync sets RetrieveFromStream as the request's synchronous stream handler.
 * Schema errors and warnings are logged. Any exception while reading is logged and not rethrown,
 * so the types added before it stay.
 */
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTXsd;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Schema;

namespace RestExcelAddIn.RESTParsers
{
    public class XsdParser : IRestParser
    {
        private string targetNamespace;
        private XsdTypes types;

        public XsdParser(string targetNamespace, XsdTypes types)
        {
            this.targetNamespace = targetNamespace;
            this.types = types;
        }

        /// <summary>
        /// Errors and warnings are logged the same way, with the line number taken from
        /// args.Exception.
        /// </summary>
        private void ValidationCallback(object sender, ValidationEventArgs args)
        {
            switch (args.Severity)
            {
                case XmlSeverityType.Error:
                case XmlSeverityType.Warning:
                    SimpleLogger.SimpleLog.Error(
                            string.Format("---> XML {0}: {1} (Line {2})",
                                    args.Severity,
                                    args.Message,
                                    args.Exception.LineNumber), true);
                    break;
            }
        }

        public void RetrieveFromStream(Stream stream, HttpWebRequestState state)
        {
            int itemCount = 0;
            int typeCount = 0;
            SimpleLogger.LogWatch watch = new SimpleLogger.LogWatch();
            try
            {
                XmlSchema schema = XmlSchema.Read(stream, ValidationCallback);
                if (schema != null)
                {
                    itemCount = schema.Items.Count;
                    // Items holds only top-level schema objects, so anonymous simple types nested
                    // in other definitions are not collected.
                    foreach (XmlSchemaObject xmlObject in schema.Items)
                    {
                        {
                            if (xmlObject is XmlSchemaSimpleType)
                            {
                                string localName = ((XmlSchemaSimpleType)xmlObject).Name;
                                XsdType extXmlType = new XsdType((XmlSchemaSimpleType)xmlObject);
                                types.Add(localName, extXmlType);
                                typeCount++;
                            }
                            else if (xmlObject is XmlSchemaComplexType)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.SimpleLog.Log(ex);
            }
            // Runs even after a failed read, so state must not be null; the log names the schema
            // by the id taken from its query string.
            string id = JalvodexPkHRef.ExtractId(state.queryStr);
            watch.Log($"Parse file {id}, XmlSchema.Items.Count={itemCount}, XmlSchemaSimpleType.Count={typeCount}");
        }

        public async Task RetrieveFromQueryAsync(RestConn conn, HttpWebRequestState state, System.Threading.CancellationToken ct)
        {
            state.streamProc = this.RetrieveFromStream;
            await conn.PerformAsync(state, ct);
        }
    }
}
