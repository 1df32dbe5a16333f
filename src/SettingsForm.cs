/*
 * Edits the connection settings held in Config. The constructor copies Config values into the
 * fields, and OK parses the ports, writes every field back and saves. The test button asks for
 * credentials in a login dialog, connects using the unsaved field values, and shows the server
 * version and default organization. A password obtained there is kept in _password and written to
 * Config on OK. The clipboard button fills fields from a URL, a toggle shows or hides the proxy
 * rows, and tooltips take their titles from labels stored in the text boxes' Tags.
 */
using RestExcelAddIn.Helpers;
using RestExcelAddIn.RESTConn;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RestExcelAddIn
{
    public partial class SettingsForm : Form
    {
        /// <summary>
        /// Password captured by the connection test, from the login dialog or from Config.Password
        /// after a password change; set back to null when the test throws.
        /// </summary>
        private string _password;
        /// <summary>
        /// Starts false, so the proxy rows are hidden when the form opens; btnProxy_Click flips it.
        /// </summary>
        private bool isProxy = false;

        public SettingsForm()
        {
            // Called before InitializeComponent, whose resource lookups use the current UI
            // culture.
            Config.SetCurrentUICulture();
            InitializeComponent();
            imgServer.Image = PictureHelpers.GetImageMso("ServerConnection", 32, 32);
            edtServer.Text = Config.Host;
            edtPort.Text = Convert.ToString(Config.Port);
            edtProxyHost.Text = Config.ProxyHost;
            // A proxy port of 0 shows as an empty field, which btnOK_Click turns back into 0.
            edtProxyPort.Text = (Config.ProxyPort == 0) ? "" : Convert.ToString(Config.ProxyPort);
            edtUser.Text = Config.User;
            chkSchemeHttps.Checked = Config.SchemeHttps;
            // store owner labels for tooltips
            edtUser.Tag = lblUser;
            edtServer.Tag = lblServer;
            edtPort.Tag = lblPort;
            edtProxyHost.Tag = lblProxyHost;
            edtProxyPort.Tag = lblProxyPort;
            SetProxyVisibility(isProxy);
        }

        private void pnlClient_Paint(object sender, PaintEventArgs e)
        {
            Rectangle bounds = pnlClient.ClientRectangle;
            ControlPaint.DrawBorder(e.Graphics, bounds, Color.FromArgb(0xAC, 0xAC, 0xAC), ButtonBorderStyle.Solid);
        }

        private void pnlClient_Resize(object sender, EventArgs e)
        {
            // Repaints the whole panel so the border drawn in pnlClient_Paint follows the new
            // size.
            pnlClient.Invalidate();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void edtPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace still get through so the field stays editable.
            // Pasting bypasses KeyPress, so btnOK_Click parses the text again.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
                e.Handled = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A port that is empty or too long for a number keeps the dialog open at its field, with
            // nothing assigned.
            int proxyPort = 0;
            if (!int.TryParse(edtPort.Text, out int port))
            {
                edtPort.Focus();
                return;
            }
            // An empty proxy port is accepted and stored as 0. "8080" gives 8080, while text
            // TryParse rejects, such as "abc", focuses the field instead.
            if (edtProxyPort.Text.Length != 0 && !int.TryParse(edtProxyPort.Text, out proxyPort))
            {
                edtProxyPort.Focus();
                return;
            }
            Config.Host = edtServer.Text;
            Config.Port = port;
            Config.ProxyHost = edtProxyHost.Text;
            Config.ProxyPort = proxyPort;
            Config.User = edtUser.Text;
            Config.SchemeHttps = chkSchemeHttps.Checked;
            Config.Save();
            // Null when the test was not run or failed, and then the stored password is left as it
            // was.
            if (_password != null) {
                Config.Password = _password;
            }
            Close();
        }

        /// <summary>
        /// Runs two requests on conn, reporting progress through csw, then shows the results.
        /// Exceptions pass to the caller's handlers.
        /// </summary>
        private async System.Threading.Tasks.Task testLogin(ConnStatusWin csw, RestConn conn, string User, string Password)
        {
            csw.User = () => User;
            var pairOrg = await RestClient.GetCurrentOrganizationAsync(conn, System.Threading.CancellationToken.None, csw.DoProgressEvent);
            string RelStr = await RestClient.GetAgentVersionAsync(conn, csw.DoProgressEvent);
            MessageBox.Show(this, Strings.ServerRelease + " v" + RelStr + "\n" +
                Strings.DefaultOrganization + ": \"" + pairOrg.Value + "\"",
                Strings.AboutServer, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private async void btnTestConnection_Click(object sender, EventArgs e)
        {
            // Disabled while the test runs so a second click can't start another test; enabled
            // again once ExecuteWithStatus completes.
            btnTestConnection.Enabled = false;
            var csw = new ConnStatusWin();
            csw.DisableStop();
            await csw.ExecuteWithStatus(async () =>
            {
                string User = "";
                RestConn conn = null;
                try
                {
                    // Cancelling the login dialog skips the test and leaves _password unchanged.
                    using (var frm = new LoginForm(edtUser.Text, 0, null))
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        User = frm.User;
                        _password = frm.Password;
                        // Uses the field values rather than Config. Convert.ToInt32 throws on an
                        // empty or oversized port, which the general catch reports.
                        conn = Config.GetConnection(edtServer.Text, Convert.ToInt32(edtPort.Text), User, _password, chkSchemeHttps.Checked);
                        await testLogin(csw, conn, User, _password);
                    }
                }
                catch (ERestPwdChangeRequired)
                {
                    // After a successful change, the new password is read from Config.Password and
                    // the test runs once more. A false result leaves _password as typed.
                    if (await RestConn.ProcessPasswordChange(conn)) {
                        _password = Config.Password;
                        try { await testLogin(csw, conn, User, _password); }
                        catch (Exception e2) {
                            _password = null;
                            MessageBox.Show(this, Strings.TestConnectFailure + "\n" + e2.Message,
                                Strings.TestServer, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _password = null;
                    MessageBox.Show(this, Strings.TestConnectFailure + "\n" + ex.Message,
                        Strings.TestServer, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Always true: failures are reported by message boxes inside.
                return true;
            });
            btnTestConnection.Enabled = true;
        }

        private void btnLoadClipboard_Click(object sender, EventArgs e)
        {
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                try
                {
                    var clip = Clipboard.GetText(TextDataFormat.Text);
                    var serverUri = new Uri(clip);
                    // Any scheme other than https unchecks the box.
                    chkSchemeHttps.Checked = "https".Equals(serverUri.Scheme);
                    string apath = serverUri.PathAndQuery.Trim('/');
                    if (apath.ToLower().EndsWith("rest"))
                        apath = apath.Substring(0, apath.Length - "rest".Length).Trim('/');
                    if (!apath.Equals(""))
                    {
                        edtServer.Text = serverUri.Host + "/" + apath;
                    }
                    else
                    {
                        edtServer.Text = serverUri.Host;
                    }
                    // Uri.Port supplies the scheme's default, 80 or 443, when the URL has no port.
                    edtPort.Text = Convert.ToString(serverUri.Port);
                    var user_info = serverUri.UserInfo;
                    if (!string.IsNullOrWhiteSpace(user_info))
                    {
                        // Only the part before ':' is used; a password in the URL is ignored.
                        var user_parts = user_info.Split(':');
                        edtUser.Text = user_parts[0];
                    }
                }
                catch
                {
                    // nothing to trap here
                }
            }
        }

        private void SetProxyVisibility(bool value)
        {
            if (value == true)
            {
                // Rows 4 and 5 hold the proxy host and port. While shown, they size to their
                // content.
                lytInputConn.RowStyles[4].SizeType = SizeType.AutoSize;
                lytInputConn.RowStyles[5].SizeType = SizeType.AutoSize;
            }
            else
            {
                // While hidden, the rows keep a fixed height of 28 instead of collapsing.
                lytInputConn.RowStyles[4].SizeType = SizeType.Absolute;
                lytInputConn.RowStyles[4].Height = (float) 28.0;
                lytInputConn.RowStyles[5].SizeType = SizeType.Absolute;
                lytInputConn.RowStyles[5].Height = (float) 28.0;
            }
            lblProxyHost.Visible = value;
            lblProxyPort.Visible = value;
            edtProxyHost.Visible = value;
            edtProxyPort.Visible = value;
        }

        private void btnProxy_Click(object sender, EventArgs e)
        {
            isProxy = !isProxy;
            SetProxyVisibility(isProxy);
        }

        private void ttipSettings_Popup(object sender, PopupEventArgs e)
        {
            if (sender is ToolTip tt)
            {
                var ACtl = e.AssociatedControl;
                // Buttons take their own text as the title, and text boxes take the text of the
                // label the constructor put in Tag. Any other control keeps the previous title.
                if (ACtl is Button) { tt.ToolTipTitle = ACtl.Text; }
                else if (ACtl is TextBox)
                {
                    // Tag stores label owner
                    tt.ToolTipTitle = (ACtl.Tag != null) ? ((Control) ACtl.Tag).Text : "";
                }
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Shown modally and disposed when it closes.
            using (var frm = new frmHelp(Properties.Resources.SettingsHelp))
                frm.ShowDialog();
        }
    }
}
