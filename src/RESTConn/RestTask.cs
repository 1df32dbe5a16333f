/*
 * Runs one queued REST request for an organization. ExecConn gets a connection for the task and
 * runs ExecTask on it. ExecTask lets the parser read the query result, then calls success or
 * failure, and then runs any chained task on the same connection and token.
 */
using RestExcelAddIn.Helpers;
using SimpleLogger;
using System;
using System.Threading;
using System.Threading.Tasks;


namespace RestExcelAddIn.RESTConn
{
	public class RestTask
	{

		private int taskPk;
		private int orgPk;
		private HttpWebRequestState state;
		private RestTask nexttask;

		public Task RunningTask { get; set; }
		public RestTask(int orgPk, HttpWebRequestState state)
		{
			// Takes its key from Config.TaskPk at construction.
			taskPk = Config.TaskPk;
			this.orgPk = orgPk;
			this.state = state;
		}
		public RestTask(int orgPk, HttpWebRequestState state, RestTask nexttask) : this(orgPk, state)
		{
			this.nexttask = nexttask;
		}


		public int TaskPk
		{
			get { return taskPk; }
		}

		public async Task ExecTask(RestConn conn, CancellationTokenSource cts)
		{
			if (state.parser != null)
			{
				try
				{
					state.cts = cts;
					await state.parser.RetrieveFromQueryAsync(conn, state, cts.Token);
					// A cancelled run that ends without an exception counts as a failure.
					if (cts.IsCancellationRequested)
					{
						state.failure?.Invoke();
					}
					else
					{
						state.success?.Invoke();
					}
				}
				catch (Exception ex)
				{
					if (state.failure != null)
					{
						state.failure();
					}
					SimpleLog.Log(ex, false, 0);
					throw;
				}
			}
			// The chained task runs even when this state has no parser, sharing the same
			// connection and token.
			if (nexttask != null)
			{
				await nexttask.ExecTask(conn, cts);
			}
		}

		public async Task ExecConn(CancellationTokenSource cts)
		{
			var watch = new LogWatch();
			try
			{
				// The using block disposes the connection once the whole chain ends or throws.
				using (RestConn conn = await RestConn.GetConnection(this, orgPk, cts.Token))
					await ExecTask(conn, cts);
			}
			catch (Exception ex)
			{
				if (state.failure != null)
				{
					state.failure();
				}
				SimpleLog.Log(ex, false, 0);
				throw;
			}
			// Only reached on success, since the catch rethrows, so the timing covers completed
			// requests only.
			watch.Log($"\"{state.queryStr}\"");

		}
		public bool IsEqual(int orgPk, string query)
		{
			// string.Equals handles null queries without throwing.
			return (this.orgPk == orgPk) && string.Equals(state.queryStr, query);
		}

		public void Abort()
		{
			// Cancelling the token first stops parsing; aborting the request then ends any blocked
			// network read.
			state.cts?.Cancel();
			state.request?.Abort();
		}

		public RestTaskAction Success
		{
			set { state.success = value; }
		}

		public RestTaskAction Failure
		{
			set { state.failure = value; }
		}


		public int MaxRows
		{
			set { state.maxRows = value; }
		}


	}
}
