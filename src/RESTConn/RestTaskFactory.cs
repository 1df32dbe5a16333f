/*
 * Collects RestTasks, adds GET tasks through AddTask, and runs them all at once. Each run goes
 * through TryExecute, which asks for sign-in first and retries the work after a failed sign-in
 * once a new one succeeds. It turns every other failure into a logged message box and false.
 * ExecRequests and ExecXsdTasks cancel the remaining work when one part fails.
 * ExecIndependentRequests lets each part run to its end.
 */
using RestExcelAddIn.Helpers;
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RestExcelAddIn.RESTConn
{
	public class RestTaskFactory : List<RestTask>
	{

		public async static Task<bool> TryExecute(Func<Task> func, CancellationTokenSource cts, bool canAuthorize = true)
		{

			// Failure count 0 and a null message: sign-in is checked before any work, and refusal
			// returns false without running func.
			if (!await RestClient.DoAuthorize(0, null))
			{
				return false;
			}

			bool passwordChanged = false;

			// The loop repeats func only after EUnauthorized followed by a successful DoAuthorize;
			// every other path returns.
			while (true)
			{
				try
				{
					await func();
					return true;

				}
				catch (ERestPwdChangeRequired)
				{
					// passwordChanged starts false and is set only just before returning, so each
					// pass through this catch processes the password change and returns false.
					if (passwordChanged)
					{
						continue;
					}
					else if (await RestConn.ProcessPasswordChange(null))
					{
						passwordChanged = true;
						return false;
					}
					else
					{
						return false;
					}
				}
				catch (EUnauthorized ex)
				{
					SimpleLog.Log(ex.GetType().Name + ": " + ex.Message, SimpleLog.Severity.Info, true);
					Config.Password = null;
					// Pooled connections are dropped so that the retry opens new ones with the new
					// credentials.
					RestConn.ClearPool();
					if (canAuthorize)
					{
						// The count is read before clearing so the sign-in prompt sees how many
						// failures led to it.
						int authfailures = RestConn.AuthFailuresCount;
						RestConn.AuthFailuresClear();
						if (!await RestClient.DoAuthorize(authfailures, ex.Message))
						{
							// Leaving the loop when sign-in is refused ends in the final return
							// false.
							break;
						}
					}
					else
					{
						SimpleLog.Log(ex, true, 0);
						MessageBox.Show(ex.Message);
						return false;
					}
				}
				catch (EConnectFailure ex)
				{
					SimpleLog.Log(ex.GetType().Name + ": " + ex.Message, SimpleLog.Severity.Info, true);
					RestConn.ClearPool();
					MessageBox.Show(ex.Message);
					return false;
				}
				catch (System.Net.WebException ex)
				{
					SimpleLog.Log(ex, true, 0);
					MessageBox.Show(ex.Message);
					return false;
				}
				catch (OperationCanceledException ex)
				{
					SimpleLog.Log(ex, true, 0);
					// Cancellations show the generic aborted message instead of the exception
					// text.
					MessageBox.Show(Strings.RequestAborted);
					return false;
				}
				catch (Exception ex)
				{
					SimpleLog.Log(ex, true, 0);
					MessageBox.Show(ex.Message);
					return false;
				}

			}

			return false;
		}

		public async Task<bool> ExecRequests(CancellationTokenSource cts = null)
		{
			if (this.Count == 0)
			{
				return false;
			}

			if (cts == null)
			{
				// A new token source is made when none is given, so the first-failure cancel below
				// has something to cancel.
				cts = new CancellationTokenSource();
			}
			return await TryExecute(async () =>
			{
				// ConvertAll starts every ExecConn at once, and each allocates its own connection
				// from the pool.
				var runningTasks = ConvertAll(rt => rt.ExecConn(cts));
				// The first request to fail, whichever finishes first, cancels the others; one that asks for
				// sign-in does not, as the requests run again with this token after it.
				runningTasks.ForEach(t => t.ContinueWith(_ => { if (!(t.Exception.InnerException is EUnauthorized)) cts.Cancel(); },
					TaskContinuationOptions.OnlyOnFaulted));
				// WhenAll waits for every task even after cancellation, then rethrows a failure
				// into TryExecute.
				await Task.WhenAll(runningTasks);
				
			}, cts);
		}

		public async Task<bool> ExecIndependentRequests()
		{
			if (this.Count == 0)
			{
				return false;
			}
			// Nothing cancels this token on failure, so the other requests keep running to their
			// end.
			CancellationTokenSource cts = new CancellationTokenSource();
			return await TryExecute(async () =>
			{
				var runningTasks = ConvertAll(rt => rt.ExecConn(cts));
				await Task.WhenAll(runningTasks);
			}, cts);
		}
		public static async Task<bool> ExecXsdTasks(List<Task> tasks, CancellationTokenSource cts)
		{
			// Returns false without asking for sign-in when there is nothing to run.
			if (tasks == null || tasks.Count == 0)
			{
				return false;
			}
			// canAuthorize is false, so EUnauthorized shows a message box instead of a sign-in
			// prompt and retry.
			return await TryExecute(async () =>
			{
				// The first task to fail, whichever finishes first, cancels the others.
				tasks.ForEach(t => t.ContinueWith(_ => cts.Cancel(), TaskContinuationOptions.OnlyOnFaulted));
				await Task.WhenAll(tasks);
			}, cts, false);
		}
		/// <summary>
		/// No success or failure callbacks are set; they can be set later through the returned
		/// task's setters.
		/// </summary>
		public RestTask AddTask(int orgPk, string queryStr, IRestParser parser, ProgressEvent progressEvent)
		{
			var state = new HttpGetRequestState(queryStr, parser, progressEvent);
			var task = new RestTask(orgPk, state);
			Add(task);
			return task;
		}
		public RestTask AddTask(int orgPk, string queryStr, IRestParser parser, RestTaskAction success, RestTaskAction failure = null, ProgressEvent progressEvent = null)
		{
			var state = new HttpGetRequestState(queryStr, parser, success, failure, progressEvent);
			var task = new RestTask(orgPk, state);
			Add(task);
			return task;
		}

	}
}
