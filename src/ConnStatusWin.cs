/*
 * Shows a modal progress window while asynchronous REST work runs. ExecuteWithStatus starts the
 * work, then opens the dialog, whose message loop keeps the awaited work running, and disposes the
 * form when the work ends. Request code reports through DoProgressEvent, which tracks the requests
 * in flight and updates the labels on the UI thread. Stop cancels every tracked request. A
 * two-second timer started on showing holds off closing until it has ticked.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using RestExcelAddIn.Helpers;
using RestExcelAddIn.RESTConn;

namespace RestExcelAddIn
{
    public partial class ConnStatusWin : Form
    {
        /// <summary>
        /// Requests in flight: added on Start, removed on Done. Stop cancels all of them, and
        /// CloseWhenPossible waits until the list is empty.
        /// </summary>
        List<HttpWebRequestState> wrslist = new List<HttpWebRequestState>();
        /// <summary>
        /// Rows from finished requests; the displayed count is this plus the rowsParsed of active
        /// ones, e.g. 500 done plus 120 active shows 620.
        /// </summary>
        int total;
        readonly System.Windows.Forms.Timer timer = new Timer();

        /// <summary>
        /// Replaceable source for the user label, read at construction and again at each Start
        /// event.
        /// </summary>
        public Func<string> User { get; set; } = () => Config.User;

        public ConnStatusWin()
        {
            Config.SetCurrentUICulture();
            InitializeComponent();
            CenterPictureBox();
            lblUserTxt.Text = User();
            // The tick only stops the timer, so timer.Enabled marks the first two seconds after
            // showing.
            timer.Tick += (s, e) => { timer.Stop(); };
            timer.Interval = 2000;
        }

        private void CenterPictureBox()
        {
            // Height fits the status strip plus the picture, and the picture is centred in the
            // width left of the stop panel. E.g. width 400, panel 60 and picture 100 give x = 170
            // - 50 = 120.
            ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.statMain.Height + this.picBoxView.Height);
            picBoxView.Location = new System.Drawing.Point((ClientSize.Width - pnlStop.Width) / 2 - picBoxView.Width / 2, 0);
            picBoxView.Refresh();
        }

        public void DoProgressEvent(ProgressState progress, HttpWebRequestState state)
        {
            switch (progress)
            {
                case ProgressState.Start:
                    // Requests report from worker threads, so each use of the list holds its lock.
                    lock (wrslist)
                        wrslist.Add(state);
                    this.InvokeIfRequired(() =>
                    {
                        lblUserTxt.Text = User();
                        lblStatusTxt.Text = Strings.netProcessing;
                        statMain.Refresh();
                    });
                    break;
                case ProgressState.Processing:
                    this.InvokeIfRequired(() =>
                    {
                        int sum = 0;
                        lock (wrslist)
                            wrslist.ForEach(s => sum += s.rowsParsed);
                        lblElementsProcessedTxt.Text = (sum + total).ToString();
                        statMain.Refresh();
                    });
                    break;
                case ProgressState.Query:
                    this.InvokeIfRequired(() =>
                    {
                        string decoded = WebUtility.UrlDecode(state.queryStr);
                        // ToolStrip labels treat a single & as a mnemonic prefix, so it is doubled
                        // for display while the tooltip keeps the decoded text.
                        lblQuery.Text = decoded.Replace("&", "&&");
                        lblQuery.ToolTipText = decoded;
                        statMain.Refresh();
                    });
                    break;
                case ProgressState.Done:
                    // Rows move into total before the state is removed, so the shown count never
                    // drops.
                    lock (wrslist)
                    {
                        total += state.rowsParsed;
                        wrslist.Remove(state);
                    }
                    break;
                case ProgressState.MaxRows:
                    MessageBox.Show(Strings.msgMaxRowsReached, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }
        }

        private void pnlStop_Paint(object sender, PaintEventArgs e)
        {
            var pen = new System.Drawing.Pen(System.Drawing.Color.LightGray, 1);
            var g = e.Graphics;
            g.DrawLine(pen, 0, 4, 0, pnlStop.ClientRectangle.Height - 8);
            pen.Dispose();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            timer.Stop();
            // States without a cancellation source are skipped, and Close ends the modal
            // ShowDialog.
            lock (wrslist)
                wrslist.ForEach(state => state.cts?.Cancel());
            Close();
        }

        /// <summary>
        /// Shows only a form that is not disposed and not yet visible, and starts the
        /// minimum-display timer. ShowDialog blocks the caller until Close.
        /// </summary>
        public void ShowIfNotDisposed()
        {
            if (!IsDisposed && !Visible)
            {
                timer.Start();
                ShowDialog();
            }
        }

        public void CloseWhenPossible()
        {
            // Stays open while any request is still tracked.
            if (wrslist.Count != 0)
            {
                return;
            }

            if (timer.Enabled)
            {
                // Defers the close to the pending tick, two seconds after showing.
                timer.Tick += (s, e) => CloseDialog();
            }
            else
            {
                CloseDialog();
            }
        }

        /// <summary>
        /// Mono ignores Close() of a modal form while another modal form is the active one (e.g.
        /// after a message box owned by that form), but a DialogResult still ends the dialog. A
        /// form not shown yet is closed, and so disposed, as before.
        /// </summary>
        private void CloseDialog()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        public async Task<T> ExecuteWithStatus<T>(Func<Task<T>> func)
        {
            try
            {
                // The work is started before ShowDialog, so it runs while the modal loop is
                // active; its continuation closes the window, also when the work fails.
                Task<T> task = new Func<Task<T>>(async () =>
                                       {
                                           try
                                           {
                                               return await func();
                                           }
                                           finally
                                           {
                                               CloseWhenPossible();
                                           }
                                       }).Invoke();
                ShowIfNotDisposed();
                return await task;
            }
            finally
            {
                // Disposes on success, fault or cancellation, so each window serves one call only.
                Dispose();
            }
        }

        /// <summary>
        /// Lets callers remove the option to cancel.
        /// </summary>
        public void DisableStop()
        {
            btnStop.Enabled = false;
        }
    }
}
