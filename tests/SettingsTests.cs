/*
 * Drives SettingsForm, both directly and through the ribbon's properties button, with a test
 * server running. The tests check that OK stores the values in Config and in the user settings,
 * that Cancel closes without storing, that a server URL on the clipboard is split into the fields,
 * that Test connection logs in and reports its result, and that Help shows its text. Forms opened
 * by buttons are handled in the second argument of Ui.Run. It fills LoginForm and
 * ChangePasswordForm, records the text of message boxes and closes them, so that modal calls
 * return and the test body can continue.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace RestExcelAddIn.Tests
{
    /// <summary>The connection settings dialog.</summary>
    public class SettingsTests
    {
        [Fact]
        public void OkSavesSettingsAndTheirBackupAndLoadReadsThemBack()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    var form = new SettingsForm();
                    form.Show();
                    Ui.Find<TextBox>(form, "edtServer").Text = "example.org/erp";
                    Ui.Find<TextBox>(form, "edtPort").Text = "";   // no port: nothing is assigned and the dialog stays
                    Ui.Find<Button>(form, "btnOK").PerformClick();
                    // The short delay gives the form time to close before Visible is read.
                    await System.Threading.Tasks.Task.Delay(100);
                    Assert.True(form.Visible);
                    // With the port missing, OK stored nothing, so Config.Host still holds its
                    // earlier value instead of the server typed above.
                    Assert.Equal("localhost", Config.Host);
                    Ui.Find<TextBox>(form, "edtPort").Text = "8443";
                    Ui.Find<TextBox>(form, "edtUser").Text = "janis";
                    Ui.Find<CheckBox>(form, "chkSchemeHttps").Checked = true;
                    // The proxy button reveals the proxy fields, which start hidden, as the
                    // reopened dialog below shows again.
                    Ui.Find<Button>(form, "btnProxy").PerformClick();
                    Assert.True(Ui.Find<TextBox>(form, "edtProxyHost").Visible);
                    Ui.Find<TextBox>(form, "edtProxyHost").Text = "proxy.local";
                    Ui.Find<TextBox>(form, "edtProxyPort").Text = "3128";
                    Ui.Find<Button>(form, "btnOK").PerformClick();

                    // Config is overwritten before Load, so the asserted values must come back
                    // from storage and not from memory.
                    Config.Host = "changed";
                    Config.ProxyPort = 1;
                    Config.Load();
                    Assert.Equal(new object[] { "example.org/erp", 8443, "janis", true, "proxy.local", 3128 },
                        new object[] { Config.Host, Config.Port, Config.User, Config.SchemeHttps, Config.ProxyHost, Config.ProxyPort });
                    // Reload rereads the application settings as a fresh start would. The backup
                    // is checked as the user.config file under Config.DataDir containing the proxy
                    // host.
                    Properties.Settings.Default.Reload(); // as at the next start
                    Assert.Equal("example.org/erp", Properties.Settings.Default.Server);
                    Assert.Contains("<value>proxy.local</value>", File.ReadAllText(Config.DataDir + @"\Conf\user.config"));

                    form = new SettingsForm();
                    form.Show();
                    Assert.Equal("8443", Ui.Find<TextBox>(form, "edtPort").Text);
                    // The proxy fields are hidden again when the dialog opens, even though a proxy
                    // host is saved.
                    Assert.False(Ui.Find<TextBox>(form, "edtProxyHost").Visible);
                    Ui.Find<Button>(form, "btnCancel").PerformClick();
                    await System.Threading.Tasks.Task.Delay(100);
                    Assert.False(form.Visible);
                }, form => { });   // the dialogs stay until the test closes them
        }

        [Fact]
        public void ServerUrlOnTheClipboardFillsSchemeHostPortAndUser()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    var form = new SettingsForm();
                    form.Show();
                    // https sets the scheme checkbox, the user before @ goes to its own field, the
                    // port fills the port box, and the path before /rest is appended to the host
                    // in the server field.
                    Clipboard.SetText("https://janis@example.org:8443/erp/rest");
                    Ui.Find<Button>(form, "btnLoadClipboard").PerformClick();
                    Assert.True(Ui.Find<CheckBox>(form, "chkSchemeHttps").Checked);
                    Assert.Equal("example.org/erp", Ui.Find<TextBox>(form, "edtServer").Text);
                    Assert.Equal("8443", Ui.Find<TextBox>(form, "edtPort").Text);
                    Assert.Equal("janis", Ui.Find<TextBox>(form, "edtUser").Text);
                    Clipboard.SetText("http://erp.local:8080/rest");   // no path before rest: the host alone
                    Ui.Find<Button>(form, "btnLoadClipboard").PerformClick();
                    Assert.Equal("erp.local", Ui.Find<TextBox>(form, "edtServer").Text);
                    Assert.Equal("8080", Ui.Find<TextBox>(form, "edtPort").Text);
                    form.Close();
                    await System.Threading.Tasks.Task.CompletedTask;
                });
        }

        /// <summary>
        /// Runs once with the right password, expecting the server's version and default
        /// organisation in the message, and once with a wrong one, expecting the login failure
        /// text.
        /// </summary>
        [Theory]
        [InlineData("Anna2024", "v3.4.1\nDefault organization: \"Northwind Trading\"")]
        [InlineData("wrong", "Wrong user name or password")]
        public void TestConnectionAsksThePasswordThenShowsVersionAndOrganisationOrTheFailure(string password, string expected)
        {
            var messages = new List<string>();
            bool progressClosed = false;
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    // The host is loaded with a user but no password, so Test connection has to
                    // ask for one through LoginForm.
                    Host host = Host.Load(server, "anna", null);
                    host.Ribbon.btnProperties.PerformClick(); // the settings dialog is modal: this returns when it closes
                    Assert.Contains(expected, messages.Single());
                    Assert.True(progressClosed);
                    await Task.CompletedTask;
                }, async form =>
                {
                    if (form is SettingsForm)
                    {
                        // Points the dialog at this test server's port before starting the test.
                        Ui.Find<TextBox>(form, "edtPort").Text = server.Port.ToString();
                        Ui.Find<Button>(form, "btnTestConnection").PerformClick();
                    }
                    else if (form is LoginForm)
                    {
                        Ui.Find<TextBox>(form, "edtPassword").Text = password;
                        Ui.Find<Button>(form, "btnOk").PerformClick();
                    }
                    else if (Ui.MessageText(form) is string text)
                    {
                        messages.Add(text);
                        form.Close();
                        Form settings = Application.OpenForms.OfType<SettingsForm>().Single();
                        // Polls every 50 ms, at most 100 times (about five seconds), for the
                        // ConnStatusWin progress window to disappear. Closing the settings dialog
                        // afterwards lets the modal properties click return.
                        for (int i = 0; i < 100 && !progressClosed; i++, await Task.Delay(50))
                            progressClosed = !Application.OpenForms.OfType<ConnStatusWin>().Any();
                        settings.Close();
                    }
                });
        }

        /// <summary>
        /// After logging in, a user who must change the password is taken through
        /// ChangePasswordForm before the connection result is shown. The new password ends up in
        /// Config.Password.
        /// </summary>
        [Fact]
        public void TestConnectionOfAUserWhoMustChangeHisPasswordChangesItFirst()
        {
            var messages = new List<string>();
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server, "peter", null);
                    var form = new SettingsForm();
                    form.Show();
                    Ui.Find<TextBox>(form, "edtPort").Text = server.Port.ToString();
                    Ui.Find<Button>(form, "btnTestConnection").PerformClick();
                    await Ui.Until(() => messages.Count == 1);
                    Assert.Contains("v3.4.1", messages[0]);
                    Assert.Equal("Peter2025x", Config.Password);
                    // Waits, with a limit of 10 passed to Until, for the progress window to close
                    // before the dialog is closed.
                    await Ui.Until(() => !Application.OpenForms.OfType<ConnStatusWin>().Any(), 10);
                    form.Close();
                }, form =>
                {
                    if (form is LoginForm)
                    {
                        Ui.Find<TextBox>(form, "edtPassword").Text = "Peter2024";
                        Ui.Find<Button>(form, "btnOk").PerformClick();
                    }
                    else if (form is ChangePasswordForm)
                    {
                        Ui.Find<TextBox>(form, "edtOldPassword").Text = "Peter2024";
                        // Both new-password boxes get the same value, since the second one
                        // confirms the first.
                        Ui.Find<TextBox>(form, "edtNewPassword").Text = Ui.Find<TextBox>(form, "edtNewPassword2").Text = "Peter2025x";
                        Ui.Find<Button>(form, "btnOk").PerformClick();
                    }
                    else if (Ui.MessageText(form) is string text)
                    {
                        messages.Add(text);
                        form.Close();
                    }
                });
        }

        [Fact]
        public void HelpShowsTheSettingsHelpText()
        {
            string shown = null;
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    var form = new SettingsForm();
                    form.Show();
                    // Help opens frmHelp. The handler copies its rich text and closes it, and the
                    // check only needs the word Port in that text.
                    Ui.Find<Button>(form, "btnHelp").PerformClick();
                    Assert.Contains("Port", shown);
                    form.Close();
                    await System.Threading.Tasks.Task.CompletedTask;
                }, form =>
                {
                    if (form is frmHelp)
                    {
                        shown = Ui.Find<RichTextBox>(form, "rtbHelp").Text;
                        form.Close();
                    }
                });
        }
    }
}
