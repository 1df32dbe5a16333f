/*
 * Holds everything one HTTP call needs and produces: verb, query, optional body, parser,
 * callbacks, progress event, row limits, and the live request and response. The Get and Post
 * subclasses only fix the verb and fill the optional members. Two timeout helpers abort the
 * request with a message if no response has arrived WaitTime milliseconds after they start.
 */
using RestExcelAddIn.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RestExcelAddIn.RESTConn
{
	public class HttpWebRequestState
	{

		/// <summary>
		/// No row limit by default; RestTask.MaxRows overwrites it.
		/// </summary>
		public int maxRows { get; set; } = int.MaxValue;
		public const int ROWS_INCREMENT = 50;
		public CancellationTokenSource cts { get; set; }
		public bool isCallback { get; set; }
		public HttpVerb method { get; }
		public string queryStr { get; }
		public string uri { get; set; }
		/// <summary>
		/// 5000 ms. The abort message shows it in whole seconds, so 5000 / 1000 gives "5 sec".
		/// </summary>
		public int WaitTime { get; } = 5000;
		public string body { get; }
		public System.Net.HttpWebRequest request { get; set; }
		public System.Net.HttpWebResponse response { get; set; }
		public StreamProcHandler streamProc { get; set; }
		public StreamProcHandlerAsync streamProcAsync { get; set; }
		public IRestParser parser { get; set; }
		public RestTaskAction success { get; set; }
		public RestTaskAction failure { get; set; }
		public object result { get; set; }
		public int orgPk { get; set; }
		public int rowsParsed { get; set; }
		public DoExceptionDelegate doException
		{
			get; set;
		}
		public ProgressEvent progressEvent { get; set; }

		public HttpWebRequestState(HttpVerb method, string queryStr, string body = null)
		{
			this.method = method;
			this.queryStr = queryStr;
			this.body = body;
		}
		private void StartTimeout()
		{
			// A period of Timeout.Infinite makes this timer fire once, WaitTime after creation.
			new System.Threading.Timer(s =>
			{
				// A null response means none has arrived yet, so the request is aborted with the
				// timeout message.
				if (((HttpWebRequestState)s).response == null)
				{
					Config.SetCurrentUICulture();
					string msg = $"{Strings.exServerInactive} {WaitTime/1000} sec";
					((HttpWebRequestState)s).request?.AbortWithMsg(msg, this);
				}
			}, this, WaitTime, Timeout.Infinite);
		}

		private async Task StartTimeoutAsync(RestConn conn, CancellationToken ct)
		{
			// ContinueWith has no continuation options, so this runs even when the delay is
			// cancelled. It logs and checks the response either way.
			await Task.Delay(WaitTime, ct).ContinueWith(_ =>
			{
				if (conn!=null)
				{
					SimpleLogger.SimpleLog.Info($"---> Timeout ({conn.connPk})", true);
				}
				if (response == null)
				{
					string msg = $"{Strings.exServerInactive} {WaitTime / 1000} sec";
					request?.AbortWithMsg(msg, this);
				}
			});
		}
		public System.Net.HttpWebResponse GetResponse()
		{
			// Returns null when no request has been set, instead of throwing.
			return (System.Net.HttpWebResponse)request?.GetResponse();
		}

		public async Task<System.Net.HttpWebResponse> GetResponseAsync(RestConn conn, CancellationToken ct)
		{
			return await request?.GetResponseAsync(ct);
		}


	}
	public class HttpGetRequestState : HttpWebRequestState
	{
		/// <summary>
		/// GET requests never carry a body.
		/// </summary>
		public HttpGetRequestState(string queryStr) : base(HttpVerb.GET, queryStr)
		{
		}
		public HttpGetRequestState(string queryStr, IRestParser parser,ProgressEvent progressEvent) : this(queryStr)
		{
			this.parser = parser;
			this.progressEvent = progressEvent;
		}
		public HttpGetRequestState(string queryStr, IRestParser parser, RestTaskAction success, RestTaskAction failure,ProgressEvent progressEvent) : this(queryStr)
		{
			this.parser = parser;
			this.success = success;
			this.failure = failure;
			this.progressEvent = progressEvent;
		}
		public HttpGetRequestState(string queryStr, IRestParser parser) : this(queryStr)
		{
			this.parser = parser;
		}
		public HttpGetRequestState(string queryStr, ProgressEvent progressEvent) : this(queryStr)
		{
			this.progressEvent = progressEvent;
		}
	}


	public class HttpPostRequestState : HttpWebRequestState
	{
		/// <summary>
		/// The body defaults to null for POSTs sent without content.
		/// </summary>
		public HttpPostRequestState(string queryStr, string body = null) : base(HttpVerb.POST, queryStr, body)
		{
		}
	}




}
