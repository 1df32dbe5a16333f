using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTParsers;
using SimpleLogger;

namespace RestExcelAddIn.RESTWadl {
    /// <summary>
    /// Collection of WadlFilter.
    /// </summary>
    public class WadlFilters : Dictionary<string, WadlFilter>, IRestParser {
        /// <summary>
        /// Retrieve filters from a stream.
        /// </summary>
        /// <param name="stream">Stream.</param>
        public async Task RetrieveFromStreamAsync(Stream stream, HttpWebRequestState state, CancellationToken ct) {
            WadlFilterParser parser = new WadlFilterParser(this, stream, state);
            await parser.ParseXMLAsync(ct);
        }

        /// <summary>
        /// Retrieve filters from a file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        public async Task RetrieveFromFileAsync(string filePath) {
            using (var fs = File.OpenRead(filePath)) {
                await RetrieveFromStreamAsync(fs, null, CancellationToken.None);
            }
        }

        /// <summary>
        /// Retrieve filters from a RestFull endpoint.
        /// </summary>
        /// <param name="conn">REST connection.</param>
        /// <param name="state">The request state.</param>
        public async Task RetrieveFromQueryAsync(RestConn conn, HttpWebRequestState state, CancellationToken ct) {
            state.streamProcAsync = RetrieveFromStreamAsync;
            await conn.PerformAsync(state, ct);
        }
    }
}
