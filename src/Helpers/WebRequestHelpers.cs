/*
 * Two extensions for HttpWebRequest. GetResponseAsync ties a request to a CancellationToken:
 * cancelling aborts the request, and the resulting WebException is reported as
 * OperationCanceledException. AbortWithMsg aborts a request through a non-public Abort overload,
 * so that pending calls fail with a WebException that carries a chosen message and status
 * RequestCanceled.
 */
using RestExcelAddIn.RESTConn;
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace RestExcelAddIn.Helpers
{
    public static class WebRequestHelpers
    {
        public static async Task<HttpWebResponse> GetResponseAsync(this HttpWebRequest request, CancellationToken ct)
        {
            // The registration is disposed when the response arrives or fails, so cancelling after
            // that point does not abort anything.
            using (ct.Register(() =>
            {
                request.Abort();
            }, useSynchronizationContext: false))
            {
                try
                {
                    return (HttpWebResponse)await request.GetResponseAsync();
                }
                catch (WebException e)
                {
                    //Must only track exceptions caused by cancellation,
                    //normal exceptions must be propagated
                    if (ct.IsCancellationRequested)
                    {
                        // Only raised when the token was cancelled. Other WebExceptions, such as
                        // HTTP errors, are rethrown unchanged.
                        throw new OperationCanceledException(e.Message, e, ct);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// The WebException uses status RequestCanceled, which RestConn.ProcessWebException turns
        /// into OperationCanceledException. Its Source is set to the request's uri so that handlers
        /// can tell which call failed.
        /// </summary>
        public static void AbortWithMsg(this HttpWebRequest request, string msg, HttpWebRequestState state, Exception ex = null)
        {
            var mi = request.GetType().GetMethod("Abort", BindingFlags.Instance | BindingFlags.NonPublic);
            WebException wex = new WebException(msg, ex, WebExceptionStatus.RequestCanceled, null);
            wex.Source = state.uri;
            mi.Invoke(request, new object[] { wex, 1 });
        }
    }
}
