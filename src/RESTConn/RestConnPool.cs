/*
 * Pools RestConn objects in one list, which every reader and writer locks except the count checks.
 * AllocConnectionAsync first reuses an idle connection for the wanted organization. Otherwise,
 * below the cap, it creates one, switches it to the target organization and only then adds it.
 * FreeConnection marks a connection idle and stamps its last use. A one-minute timer then closes
 * connections idle for over 60 seconds. InitFirstConnectionAsync sets the static default
 * organization, which requests with organization 0 rely on.
 */
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RestExcelAddIn.RESTConn
{
	public class RestConnPool
	{

		/// <summary>
		/// Incremented on each EUnauthorized while opening a connection; read by callers and reset
		/// by AuthFailuresClear.
		/// </summary>
		private int _AuthFailuresCount;
		private int _MaxNoOfConnection = 1000;
		private List<RestConn> _RestConnList = new List<RestConn>();
		private System.Timers.Timer _LiveTimer = new System.Timers.Timer();


		public RestConnPool()
		{
			// 60000 ms, so the idle check runs once a minute on a thread-pool thread.
			_LiveTimer.Interval = 60000D;
			_LiveTimer.Elapsed += LiveTimerElapsed;
			_LiveTimer.Enabled = true;
		}

		public int MaxNoOfConnection
		{
			get { return _MaxNoOfConnection; }
			set { _MaxNoOfConnection = value; }
		}
		public int ConnectionCount
		{
			get { return _RestConnList.Count; }
		}

		private void LiveTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			lock (_RestConnList)
			{
				foreach (RestConn conn in _RestConnList)
				{
					// A connection freed at 10:00:00 survives a tick at 10:00:30 and is closed at
					// the next tick after 10:01:00.
					if (!conn.IsInUse && (conn.LastUsage.AddSeconds(60) < System.DateTime.Now))
					{
						conn.Close();
						_RestConnList.Remove(conn);
						// Removing an item invalidates the foreach enumerator, so each tick prunes
						// at most one connection.
						break;
					}
				}
			}
		}

		public async Task InitFirstConnectionAsync()
		{
			RestConn conn = Config.GetConnection();
			// Must finish before allocations with organization 0 or less can find pooled
			// connections; while DefaultOrgPk is 0 they always open new ones.
			RestConn.DefaultOrgPk = (await RestClient.GetDefaultOrganizationAsync(conn, CancellationToken.None)).Key;
			conn.task = null;
			conn.LastUsage = DateTime.Now;
			conn.IsInUse = false;
			lock (_RestConnList)
				_RestConnList.Add(conn);
		}

		public virtual async Task<RestConn> AllocConnectionAsync(RestTask task, int orgPk, CancellationToken cancel)
		{
			RestConn conn = null;
			// The idle timer prunes idle connections on a pool thread, so finding one and taking it
			// hold the list's lock together.
			lock (_RestConnList)
			{
				if (orgPk > 0)
				{
					conn = _RestConnList.Find(c => !c.IsInUse && (c.orgPk == orgPk));
				}
				else if (RestConn.DefaultOrgPk != 0)
				{
					conn = _RestConnList.Find(c => !c.IsInUse && (c.orgPk == RestConn.DefaultOrgPk));
				}
				if (conn != null)
				{
					conn.task = task;
					conn.IsInUse = true;
					return conn;
				}
			}
			// Reached only when no idle connection matched.
			if (_RestConnList.Count < _MaxNoOfConnection)
			{
				cancel.ThrowIfCancellationRequested();
				try
				{
					conn = Config.GetConnection();
					int targetOrgPk;
					try
					{
						// The current organization is fetched first so the switch below is skipped
						// when the new connection is already on the target.
						await RestClient.GetCurrentOrganizationAsync(conn, cancel, null);
						// Only 0 maps to the default organization; any other value, negative
						// included, is used as given.
						targetOrgPk = (orgPk == 0) ? RestConn.DefaultOrgPk : orgPk;
						if (targetOrgPk != conn.orgPk)
						{
							await RestClient.SetOrganizationAsync(conn, targetOrgPk, cancel);
						}
					}
					catch (EUnauthorized)
					{
						_AuthFailuresCount++;
						throw;
					}
					catch (OperationCanceledException)
					{
						throw;
					}
					catch (ERestPwdChangeRequired)
					{
						throw;
					}
					catch (Exception)
					{
						// Failures other than cancellation, sign-in or password change clear the
						// stored password before being rethrown.
						Config.Password = null;
						throw;
					}
					// Added only after the organization switch succeeded, so a connection that
					// failed setup never enters the pool.
					lock (_RestConnList)
						_RestConnList.Add(conn);
					conn.task = task;
					conn.IsInUse = true;
					return conn;
				}
				finally
				{
					// A connection taken just before the cancellation goes back to the pool.
					if (cancel.IsCancellationRequested && conn?.IsInUse == true)
						FreeConnection(conn);
					// Still throws when cancellation arrived just as a connection was taken, after
					// it has been freed above.
					cancel.ThrowIfCancellationRequested();
				}
			}
			else if (_RestConnList.Count >= _MaxNoOfConnection)
			{
				throw new ERestException("Maximum Number of connection exceeded");
			}
			throw new ERestException("Unable to allocate a new connection");
		}

		/// <summary>
		/// Runs without the list lock; only the connection's own flags change.
		/// </summary>
		public void FreeConnection(RestConn conn)
		{
			conn.task = null;
			conn.LastUsage = DateTime.Now;
			conn.IsInUse = false;
		}

		public void Clear()
		{
			lock (_RestConnList)
			{
				// Each connection is closed before the list is emptied.
				_RestConnList.ForEach(c => c.Close());
				_RestConnList.Clear();
			}
		}
		public void AuthFailuresClear()
		{
			_AuthFailuresCount = 0;
		}
		public int AuthFailuresCount
		{
			get { return _AuthFailuresCount; }
		}

	}
}
