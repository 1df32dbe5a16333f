/*
 * A client for an XML REST server. Each call fills an HttpWebRequestState that moves through the
 * whole pipeline. PrepareRequest builds the URL and HttpWebRequest and sets auth and headers; the
 * body is written; then UpdateConf reads org and session headers, ValidateContentType checks the
 * reply, and the state's stream delegate consumes the body. The pipeline can be driven three ways:
 * Perform (sync), PerformAsync, and PerformCallback (Begin/End). Each way routes errors through
 * ProcessWebException and ProcessException and raises progress Start/Done around the request. All
 * instances share one static pool. The static constructor sets TLS 1.2 and certificate validation
 * for the whole process.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading;
using System.Net.Mime;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Web;
using System.Text;
using System.Net.Security;
using System.Collections.Generic;
using System.Security;
using SimpleLogger;

namespace RestExcelAddIn.RESTConn
{
    public class RestConn : IDisposable
    {
        /// <summary>
        /// These defaults apply only to the parameterless constructor. The other constructors
        /// overwrite host and port, and the third one overwrites auth.
        /// </summary>
        private string host = "localhost";
        private string urlprefix = "";
        private int port = 81;
        private RESTAuth auth = new RESTAuth();
        private WebProxy proxy = null;
        /// <summary>
        /// This value is sent as the Accept header and as the POST ContentType. ValidateContentType
        /// also demands it exactly as the response media type.
        /// </summary>
        private string accept = "application/xml";
        private bool schemeHttps = false;


        /// <summary>
        /// One pool for the whole process. The write-only Pool property lets it be replaced.
        /// GetConnection, Dispose, ClearPool and the auth-failure members all go through whichever
        /// pool is current.
        /// </summary>
        private static RestConnPool pool = new RestConnPool();

        public static RestConnPool Pool
        {
            set { pool = value; }
        }

        /// <summary>
        /// Last used timestamp, used for Connection Pool
        /// </summary>
        public DateTime LastUsage { get; set; }

        /// <summary>
        /// Indicates whether this connection is used
        /// </summary>
        public bool IsInUse { get; set; }
        
        /// <summary>
        /// Org Pk of the connection (if 0 default OrgPk)
        /// </summary>
        /// <see cref="RestConn.DefaultOrgPk"/>
        public int orgPk { get; set; }

        /// <summary>
        /// Org Name of the connection (if empty default x_cust_name)
        /// </summary>
        /// <see cref="RestConn.DefaultOrgPk"/>
        public string orgName { get; set; }

        /// <summary>
        /// Rest Conn Pk
        /// </summary>
        public int connPk { get; set; }

        /// <summary>
        /// RESTTask associated with this connection
        /// </summary>
        public RestTask task { get; set; }

        /// <summary>
        /// Static, so a change applies to every connection created afterwards.
        /// </summary>
        private static int _DefaultOrgPk = 0;

        /// <summary>
        /// Default organization of new create conections. If undefined uses standard defautl organization to each database.
        /// </summary>
        /// <remarks>
        /// Value set by the add-on configuration screen
        /// </remarks>
        public static int DefaultOrgPk
        {
            get { return _DefaultOrgPk; }
            set { _DefaultOrgPk = value; }
        }

        public RestConn()
        {
        }

        /// <summary>
        /// Anything after the first slash becomes the URL prefix. Example: host "srv/api/v1/" gives
        /// host "srv" and urlprefix "/api/v1", because the remainder "api/v1/" is trimmed of
        /// slashes and a single leading slash is added.
        /// </summary>
        public RestConn(string host, int port)
        {
            if (host.Contains("/"))
            {
                this.host = host.Substring(0, host.IndexOf("/"));
                this.urlprefix = "/" + host.Substring(host.IndexOf("/") + 1, host.Length - host.IndexOf("/") - 1).Trim('/');
            }
            else
            {
                this.host = host;
            }

            this.port = port;
            this.IsInUse = false;
            this.LastUsage = DateTime.Now;
            this.orgPk = 0;
            this.orgName = "";
            this.connPk = 0;
        }

        /// <summary>
        /// Runs the (host, port) constructor first, so the prefix split and the default values
        /// apply before auth and the scheme are set.
        /// </summary>
        public RestConn(string host, int port, RESTAuth auth, bool schemeHttps)
            : this(host, port)
        {
            this.auth = auth;
            this.schemeHttps = schemeHttps;
        }

        static RestConn()
        {
            // These ServicePointManager settings are process-wide. They affect every
            // HttpWebRequest in the add-in's AppDomain, not only requests from this class.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertficate);
        }

        public bool IsSessionIdAuth()
        {
            // Becomes true once UpdateConf has replaced auth from an IDHTTPSESSIONID cookie, or
            // when a RESTSessionIdAuth was passed to the constructor.
            return auth is RESTSessionIdAuth;
        }

        private void StreamToXml(Stream stream, HttpWebRequestState state)
        {
            XmlDocument result = new XmlDocument();
            result.XmlResolver = null;
            // The result is set before loading, so a body whose ContentLength is 0 still yields an
            // empty XmlDocument rather than leaving the result unset. Setting XmlResolver to null
            // stops external references from being resolved.
            state.result = result;
            if (state.response.ContentLength != 0)
            {
                result.Load(stream);
            }
        }

        protected void ProcessException(Exception ex, HttpWebRequestState state)
        {
            // Adds the request uri to Data for whoever receives the exception. If the state has a
            // doException handler, the error goes to it and Perform returns normally; otherwise
            // the error is thrown.
            ex.Data.Add("uri", state.uri);
            if (state.doException != null)
            {
                state.doException(ex);
            }
            else
                throw ex;
        }

        protected void ProcessWebException(WebException wex, HttpWebRequestState state)
        {
            // Cancellation and connection failures are thrown directly and never reach
            // doException.
            if (wex.Status == WebExceptionStatus.RequestCanceled)
                throw new OperationCanceledException(Strings.RequestAborted);
            if (wex.Status == WebExceptionStatus.ConnectFailure)
                throw new EConnectFailure(Strings.ConnectFailure);

            if (wex.Response != null)
            {
                using (var eresponse = (HttpWebResponse)wex.Response)
                {
                    string errorClass = null;
                    string errorMessage = null;

                    try
                    {
                        // Replaces the state's streamProc so that GetResponse reads the error
                        // body, expected as <error><class/><message/></error>, instead of the
                        // caller's data.
                        state.streamProc = (stream, pstate) =>
                        {
                            if (pstate.response.ContentLength != 0)
                            {
                                var xelem = XDocument.Load(stream).Element("error");
                                errorClass = xelem?.Element("class")?.Value;
                                errorMessage = xelem?.Element("message")?.Value;
                            }
                        };

                        // GetResponse also runs UpdateConf and ValidateContentType. A non-XML
                        // error page therefore throws there, and the empty catch leaves errorClass
                        // and errorMessage null, so mapping falls back to the status code.
                        GetResponse(state, eresponse);
                    }
                    catch { }

                    switch (eresponse.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            switch (errorClass ?? "")
                            {
                                case "EAccountBlockedException": throw new EAccountBlockedException(errorMessage);
                                case "EWrongPasswordException": throw new EWrongPasswordException(errorMessage);
                            }
                            // Example: a 401 whose class is EWrongPasswordException throws
                            // EWrongPasswordException with the server message. A 401 with no
                            // readable body throws EUnauthorized("HTTP Error 401 Unauthorized").
                            // Both the 401 and 403 cases bypass doException.
                            throw new EUnauthorized(errorMessage ?? @"HTTP Error 401 Unauthorized");

                        case HttpStatusCode.Forbidden:
                            switch (errorClass ?? "")
                            {
                                case "ERestPwdChangeRequired": throw new ERestPwdChangeRequired(errorMessage);
                            }
                            throw new EForbidden(errorMessage ?? @"HTTP Error 403 Forbidden");
                    }

                    // Needs both a class and a message. Known classes become typed exceptions
                    // passed to ProcessException; anything else falls through to the original
                    // WebException.
                    if (errorClass != null && errorMessage != null)
                    {
                        switch (errorClass)
                        {
                            case "ERestException": ProcessException(new ERestException(errorMessage), state); return;
                            case "EOleException": ProcessException(new EOleException(errorMessage), state); return;
                            case "EDatabaseError": ProcessException(new EDatabaseError(errorMessage), state); return;
                            case "EConvertError": ProcessException(new EConvertError(errorMessage), state); return;
                            case "EListError": ProcessException(new EListError(errorMessage), state); return;
                            case "TFTGError": ProcessException(new TFTGError(errorMessage), state); return;
                            case "EFTGUserError": ProcessException(new EFTGUserError(errorMessage), state); return;
                        }
                    }
                }
            }
            ProcessException(wex, state);
        }

        private void DoStartRequest(HttpWebRequestState state)
        {
            // progressEvent is optional. Perform, PerformAsync and RespCallback raise Done from a
            // finally block, so Done follows Start even when the request fails.
            state.progressEvent?.Invoke(ProgressState.Start, state);
        }

        private void DoDoneRequest(HttpWebRequestState state)
        {
            state.progressEvent?.Invoke(ProgressState.Done, state);
        }

        /// <summary>
        /// Any certificate with a policy error is refused, with no exception list. Its validity
        /// dates and issuer are logged first.
        /// </summary>
        private static bool ValidateServerCertficate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // Good certificate.
                return true;
            }
            var cert2 = cert as X509Certificate2;
            SimpleLog.Log($"SSL certificate error: {sslPolicyErrors}; NotBefore {cert2?.NotBefore}; NotAfter {cert2?.NotAfter}; Issuer: {cert.Issuer}", SimpleLog.Severity.Info);
            return false;
        }
             
        // Validate content type
        public virtual void ValidateContentType(string contentType)
        {
            // When a proxy is set, an empty content type is treated as a connection failure.
            // Perform's WebException handler then maps this to EConnectFailure.
            if (contentType.Length == 0 && proxy != null)
            {
                // Suppose unable to connect using proxy server (status code 408)
                throw new WebException("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure);
            }

            ContentType parsedContentType = new ContentType(contentType);
            // The media type must match accept exactly. The charset may be missing, but if present
            // it must be UTF-8, in any letter case. Example: "application/xml; charset=utf-8"
            // passes, while "text/xml" throws ERestException.
            if (!parsedContentType.MediaType.Equals(accept))
            {
                throw new ERestException("Invalid MediaType=" + parsedContentType.MediaType);
            }
            if (parsedContentType.CharSet != null && !parsedContentType.CharSet.Equals("UTF-8", StringComparison.OrdinalIgnoreCase))
            {
                throw new ERestException("Invalid CharSet=" + parsedContentType.CharSet);
            }
        }

        // update configuration base on returned response
        public virtual void UpdateConf(HttpWebRequestState state)
        {
            // A response without headers is treated as a timeout. The WebException it throws has
            // status ConnectFailure, so callers end up with EConnectFailure.
            if (state.response.Headers == null) // Timeout
            {
                throw new WebException("Response without headers", WebExceptionStatus.ConnectFailure);
            }

            string orgHeader = state.response.GetResponseHeader("Organization");
            if (!string.IsNullOrEmpty(orgHeader))
            {
                // Expects "pk,name". Example: 12, "Sales" sets orgPk 12 on both the state and the
                // connection, with orgName Sales after quotes and spaces are trimmed. A
                // non-numeric pk becomes 0, and a header without a comma is ignored.
                string[] orgNameSplitted = orgHeader.Split(',');

                if (orgNameSplitted.Length > 1)
                {
                    var org = 0;
                    int.TryParse(orgNameSplitted[0], out org);
                    state.orgPk = org;
                    orgPk = org;
                    orgName = orgNameSplitted[1].Trim(new char[]{ '\"', ' '});
                }
            }

            // Only the first ";"-separated segment is used. If it starts with IDHTTPSESSIONID,
            // that cookie replaces auth for every later request on this connection.
            string cookieInfo = state.response.GetResponseHeader("Set-Cookie");
            if(!string.IsNullOrEmpty(cookieInfo))
            {
                string[] info = cookieInfo.Split(';');
                if (info.Length > 0)
                {
                    string sessionInfo = info[0];
                    if(sessionInfo.StartsWith("IDHTTPSESSIONID"))
                    {
                        auth = new RESTSessionIdAuth(sessionInfo);
                    }                    
                }
            }
        }

        // Make a request to server and set message body if needed
        private byte[] PrepareRequest(HttpWebRequestState state)
        {
            byte[] bytes = null;

            state.uri = $"{(schemeHttps ? "https" : "http")}://{host}:{port}{urlprefix}{state.queryStr}";
            var req = (HttpWebRequest)WebRequest.Create(state.uri);
            req.Proxy = proxy;

            auth.SetAuthorization(req);
            // Use the request type passed in.
            req.Method = state.method.ToString();
            req.KeepAlive = Config.KeepAlive;
            req.Pipelined = Config.Pipelined;
            req.ProtocolVersion = Config.ProtocolVersion;
            req.Accept = accept;

            // A body is only sent for POST with a non-null body. ContentLength is set here because
            // it has to be set before the request stream is opened.
            if (state.method == HttpVerb.POST && state.body != null)
            {
                req.ContentType = accept;
                bytes = Encoding.UTF8.GetBytes(state.body);
                req.ContentLength = bytes.Length;
            }
            state.request = req;
            return bytes;
        }
        public virtual async Task GetRequestAsync(HttpWebRequestState state)
        {
            var bytes = PrepareRequest(state);
            if (bytes != null)
            {
                // The request stream is opened only when there is a body to send.
                using (var stream = await state.request.GetRequestStreamAsync())
                {
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
        }
        /// <summary>
        /// Blocking counterpart of GetRequestAsync, used by Perform and PerformCallback.
        /// </summary>
        public virtual void GetRequest(HttpWebRequestState state)
        {
            var bytes = PrepareRequest(state);
            if (bytes != null)
            {
                using (var stream = state.request.GetRequestStream())
                { stream.Write(bytes, 0, bytes.Length); }
            }
        }



        /// <summary>
        /// With asyncResult, the request was started by BeginGetResponse (PerformCallback);
        /// otherwise the response is fetched synchronously.
        /// </summary>
        private HttpStatusCode GetResponse(HttpWebRequestState state, IAsyncResult asyncResult = null)
        {
            HttpWebResponse response;

            if (asyncResult != null)
            {
                response = (HttpWebResponse)state.request.EndGetResponse(asyncResult);
            }
            else
            {
                response = state.GetResponse();
            }
            return GetResponse(state, response);
        }

        /// <summary>
        /// UpdateConf runs before ValidateContentType, so org and session changes apply even when
        /// the content type is rejected. The response is closed in finally, whether validation or
        /// the stream delegate throws.
        /// </summary>
        private HttpStatusCode GetResponse(HttpWebRequestState state, HttpWebResponse response)
        {
            state.response = response;
            try
            {
                UpdateConf(state);
                ValidateContentType(response.ContentType);

                if (state.streamProc != null)
                {
                    using (var stream = response.GetResponseStream())
                    {
                        state.streamProc(stream, state);
                    }
                }
            }
            finally
            {
                response.Close();
            }
            return response.StatusCode;
        }

        /// <summary>
        /// streamProcAsync takes priority over streamProc. The response is disposed by the using
        /// block on every path.
        /// </summary>
        private async Task<HttpStatusCode> GetResponseAsync(HttpWebRequestState state, CancellationToken ct)
        {
            using (var response = await state.GetResponseAsync(this, ct))
            {
                state.response = response;
                UpdateConf(state);
                ValidateContentType(response.ContentType);

                if (state.streamProcAsync != null)
                {
                    using (var stream = response.GetResponseStream())
                    {
                        await state.streamProcAsync(stream, state, ct);
                    }
                }
                else if (state.streamProc != null)
                {
                    using (var stream = response.GetResponseStream())
                    {
                        state.streamProc(stream, state);
                    }
                }
                return response.StatusCode;
            }
        }

        // make a request to server to get a response then process the response

        public void Perform(HttpWebRequestState state)
        {
            // Order: Start, write request, read response. WebExceptions go to ProcessWebException,
            // all other errors to ProcessException, and Done is raised last.
            try
            {
                state.isCallback = false;
                DoStartRequest(state);
                GetRequest(state);
                GetResponse(state);
            }
            catch (WebException wex)
            {
                ProcessWebException(wex, state);
            }
            catch (Exception ex)
            {
                ProcessException(ex, state);
            }
            finally
            {
                DoDoneRequest(state);
            }
        }

        /// <summary>
        /// Same as Perform, but raises Query before Start. Cancellation goes through the token
        /// passed to GetResponseAsync. The request-writing step does not take the token.
        /// </summary>
        public async Task PerformAsync(HttpWebRequestState state, CancellationToken ct)
        {
            try
            {
                state.isCallback = false;
                state.progressEvent?.Invoke(ProgressState.Query, state);
                DoStartRequest(state);
                await GetRequestAsync(state);
                await GetResponseAsync(state, ct);
            }
            catch (WebException wex)
            {
                ProcessWebException(wex, state);
            }
            catch (Exception ex)
            {
                ProcessException(ex, state);
            }
            finally
            {
                DoDoneRequest(state);
            }
        }

        /// <summary>
        /// Uses the configured default connection when none is given. It loads the enabled password
        /// rules first, then passes them to RestClient.DoChangePassword.
        /// </summary>
        public static async Task<bool> ProcessPasswordChange(RestConn aconn = null)
        {
            RestConn conn;
            if (aconn == null)
                conn = Config.GetConnection();
            else
                conn = aconn;
            List<RESTPasswordRequirement> pwdRequirements = await GetPwdRequirements(conn);
            return await RestClient.DoChangePassword(conn, pwdRequirements, CancellationToken.None);
        }

        public async Task TryChangePassword(string oldPwd, string newPwd, CancellationToken ct)
        {
            LogWatch watch = new LogWatch();
            string qStr = "/rest/user/changePassword";
            // SecurityElement.Escape keeps characters such as < and & from breaking the XML body;
            // for example "a<b" is sent as "a&lt;b".
            string body = "<resource><newPwd>" + SecurityElement.Escape(newPwd) + "</newPwd><oldPwd>" + SecurityElement.Escape(oldPwd) + "</oldPwd></resource>";
            HttpPostRequestState state = new HttpPostRequestState(qStr, body);
            await PerformAsync(state, ct);
            watch.Log("\"" + state.queryStr + "\"");
        }

        private static async Task<List<RESTPasswordRequirement>> GetPwdRequirements(RestConn conn)
        {
            // Get password requirements
            List<RESTPasswordRequirement> pwdRequirements = new List<RESTPasswordRequirement>();
            // The XPath keeps only Setting elements whose Name is one of the six listed codes and
            // whose Enabled text is "true". Value may be absent and then becomes null.
            HttpGetRequestState pwdReqGetRequest = new HttpGetRequestState("/rest/system/security");
            pwdReqGetRequest.streamProc = (pstream, pstate) =>
            {
                if (pstate.response.ContentLength != 0)
                {
                    foreach (XElement xmlElement in XDocument.Load(pstream)
                        ?.XPathSelectElements(
                        "//resource/LoginSettings/Setting/Name[text()='WD_LEN' or text()='WD_CASE' or text()='WD_LOGIN' or text()='WD_SPECSYM' or text()='WD_LAST' or text()='WD_NUM']/../Enabled[text()='true']/.."))
                    {
                        RESTPasswordRequirement pwdRequirement = new RESTPasswordRequirement(
                           xmlElement.Element("Name").Value,
                           xmlElement.Element("Value")?.Value,
                           xmlElement.Element("Description").Value
                           );
                        pwdRequirements.Add(pwdRequirement);
                    }
                }
            };
            // Runs with CancellationToken.None, so this lookup cannot be cancelled.
            await conn.PerformAsync(pwdReqGetRequest, System.Threading.CancellationToken.None);
            return pwdRequirements;
        }

        // Callback after receving response from server
        private void RespCallback(IAsyncResult asyncResult)
        {
            // Runs when BeginGetResponse completes. It does the response and error handling for
            // PerformCallback and raises Done for it.
            var state = (HttpWebRequestState)asyncResult.AsyncState;
            try
            {
                GetResponse(state, asyncResult);
            }
            catch (WebException wex)
            {
                ProcessWebException(wex, state);
            }
            catch (Exception ex)
            {
                ProcessException(ex, state);
            }
            finally
            {
                DoDoneRequest(state);
            }
        }

        public void PerformCallback(HttpWebRequestState state)
        {
            try
            {
                // On success Done is not raised here but later in RespCallback. That is why only
                // the catch blocks call DoDoneRequest.
                state.isCallback = true;
                DoStartRequest(state);
                GetRequest(state);
                state.request.BeginGetResponse(new AsyncCallback(RespCallback), state);
            }
            catch (WebException wex)
            {
                ProcessWebException(wex, state);
                DoDoneRequest(state);
            }
            catch (Exception ex)
            {
                ProcessException(ex, state);
                DoDoneRequest(state);
            }
        }

        public XmlDocument HttpGet(string queryStr, DoExceptionDelegate doException = null)
        {
            var state = new HttpGetRequestState(queryStr);
            state.doException = doException;
            // StreamToXml sets the XmlDocument in state.result, and the method returns it.
            state.streamProc = StreamToXml;
            Perform(state);
            return (XmlDocument)state.result;
        }

        public async Task<XmlDocument> HttpGetAsync(string queryStr, DoExceptionDelegate doException = null, ProgressEvent progress = null)
        {
            // The optional progress callback receives Query, Start and Done. The request cannot be
            // cancelled.
            var state = new HttpGetRequestState(queryStr, progress);
            state.doException = doException;
            state.streamProc = StreamToXml;
            await PerformAsync(state, CancellationToken.None);
            return (XmlDocument)state.result;
        }

        public XmlDocument HttpPost(string queryStr, string body, DoExceptionDelegate doException = null)
        {
            // The body is sent as UTF-8 with a ContentType equal to accept.
            var state = new HttpPostRequestState(queryStr, body);
            state.doException = doException;
            state.streamProc = StreamToXml;
            Perform(state);
            return (XmlDocument)state.result;
        }



        public RestConn SetProxy(string Host, Int32 Port)
        {
            // A blank host or a port of 0 removes the proxy. The method returns this, so calls can
            // be chained after construction.
            if (string.IsNullOrWhiteSpace(Host) || Port == 0)
                proxy = null;
            else
            {
                proxy = new WebProxy(Host, Port);
                // Local addresses also go through the proxy.
                proxy.BypassProxyOnLocal = false;
            }
            return this;
        }

        public void Close()
        {
            // Aborts the associated task but leaves the connection's pool state alone. Dispose
            // does the opposite: it returns the connection to the pool.
            task?.Abort();
        }

        public void Dispose()
        {
            pool.FreeConnection(this);
        }

        /// <summary>
        /// Gets a REST connection from the pool or mount a new one
        /// </summary>
        /// <param name="task">Task connection belongs to</param>
        /// <param name="orgPk">Organization Pk</param>
        /// <param name="cancel">Cancelation Token source</param>
        /// <returns></returns>
        public static Task<RestConn> GetConnection(RestTask task, int orgPk, CancellationToken cancel)
        {
            return pool.AllocConnectionAsync(task, orgPk, cancel);
        }

        public static void ClearPool()
        {
            pool.Clear();
            // Clears the pool and the stored connection keys in Config together.
            Config.ClearConnPk();
        }

        public static void AuthFailuresClear()
        {
            pool.AuthFailuresClear();
        }

        public static int AuthFailuresCount
        {
            get { return pool.AuthFailuresCount; }
        }

        public static async Task InitPool()
        {
            // Asks the pool to set up its first connection.
            await pool.InitFirstConnectionAsync();
        }
    }
}
