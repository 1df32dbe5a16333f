/*
 * Callback signatures for reporting exceptions and for processing a stream, synchronously or
 * asynchronously with cancellation, alongside its request state.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace RestExcelAddIn.RESTConn
{
	public delegate void DoExceptionDelegate(Exception ex);

    public delegate void StreamProcHandler(Stream stream, HttpWebRequestState requestState);
    public delegate Task StreamProcHandlerAsync(Stream stream, HttpWebRequestState requestState, CancellationToken ct);
}
