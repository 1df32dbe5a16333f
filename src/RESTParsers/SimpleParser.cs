/*
 * Sends a request whose response goes to the caller's stream handler. Whichever of the sync or
 * async handler the constructor received is set on the state, and the other is set to null.
 */
using RestExcelAddIn.RESTConn;
using System;
using System.Threading.Tasks;

namespace RestExcelAddIn.RESTParsers
{
    public class SimpleParser : IRestParser
    {
        private StreamProcHandlerAsync procasync;
        private StreamProcHandler proc;

        public SimpleParser(StreamProcHandlerAsync procasync)
        {
            this.procasync = procasync;
        }

        public SimpleParser(StreamProcHandler proc)
        {
            this.proc = proc;
        }

        public async Task RetrieveFromQueryAsync(RestConn conn, HttpWebRequestState state, System.Threading.CancellationToken ct)
        {
            state.streamProc = proc;
            state.streamProcAsync = procasync;
            await conn.PerformAsync(state, ct);
        }
    }
}
