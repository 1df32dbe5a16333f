/*
 * Contract for a cancellable asynchronous retrieval given a connection and request state.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RestExcelAddIn.RESTConn
{
    public interface IRestParser
    {
        Task RetrieveFromQueryAsync(RestConn conn, HttpWebRequestState state, CancellationToken ct);
    }
}
