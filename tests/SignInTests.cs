/*
 * Drives the add-in's sign-in and password-change dialogs against the REST server process. Each
 * test runs its async body on the UI thread through Ui.Run, while a second delegate answers each
 * dialog that opens, as a user would. The answers record what a dialog showed into lists captured
 * by the test body, which asserts on them once the awaited call returns. SignIn fills the name and
 * password boxes and clicks OK, so each answer is one submission.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RestExcelAddIn.RESTConn;
using Xunit;

namespace RestExcelAddIn.Tests
{
    /// <summary>The sign-in dialog on first server use, and the password change the server demands.</summary>
    public class SignInTests
    {
        private static void SignIn(Form form, string user, string password)
        {
            Ui.Find<TextBox>(form, "edtName").Text = user;
            Ui.Find<TextBox>(form, "edtPassword").Text = password;
            Ui.Find<Button>(form, "btnOk").PerformClick();
        }

        [Fact]
        public void WrongPasswordAsksAgainWithMessageAndCountThenSignsIn()
        {
            // One entry for each time the sign-in dialog is answered: the text of its
            // failed-attempt label.
            var shown = new List<string>();
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    // No password is given, so DoAuthorize has to open the sign-in dialog.
                    Host.Load(server, "anna", null);
                    Assert.True(await RestClient.DoAuthorize(0, null));
                    Assert.Equal(1, RestConn.DefaultOrgPk);
                    // The label is empty at the first answer and counts one failure at the second,
                    // after the wrong password was refused.
                    Assert.Equal(new[] { "", "Wrong user name or password (1x)" }, shown);
                }, form =>
                {
                    shown.Add(Ui.Field<ToolStripStatusLabel>(form, "lblFailedLoginAttempts").Text);
                    Assert.Equal("anna", Ui.Find<TextBox>(form, "edtName").Text);
                    // The first answer submits a wrong password and the second the right one; the
                    // name box must already hold Config.User.
                    SignIn(form, "anna", shown.Count == 1 ? "wrong" : "Anna2024");
                });
        }

        [Fact]
        public void RefusedStoredPasswordAsksForSignInThenRunsTheRequests()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    Assert.True(await RestClient.DoAuthorize(0, null));
                    Config.Password = "wrong"; // signed in, but the server now refuses the password kept in memory
                    // With the pool cleared, the report request has to connect again using the
                    // refused password, and it must lead to the sign-in dialog.
                    RestConn.ClearPool();
                    Assert.Equal("Invoices", (await Host.Report("Invoices")).reportName);
                }, form =>
                {
                    Assert.IsType<LoginForm>(form); // "The request was cancelled." would fail here
                    SignIn(form, "anna", "Anna2024");
                });
        }

        [Fact]
        public void CancelledSignInStopsTheAction()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server, "anna", null);
                    // Cancelling makes DoAuthorize return false and leaves both the password and
                    // the default organisation unset.
                    Assert.False(await RestClient.DoAuthorize(0, null));
                    Assert.Null(Config.Password);
                    Assert.Equal(0, RestConn.DefaultOrgPk);
                }, form => Ui.Find<Button>(form, "btnCancel").PerformClick());
        }

        [Fact]
        public void BlockedAccountIsRefusedWithTheServersMessage()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server, "guest", "Guest2024");
                    // No answer delegate is passed, so any dialog is dismissed; the blocked
                    // account must surface as EAccountBlockedException.
                    await Assert.ThrowsAsync<EAccountBlockedException>(() => RestClient.GetDefaultOrganizationAsync(Config.GetConnection(), default));
                });
        }

        [Fact]
        public void PasswordChangeChecksItsFieldsShowsServerRuleErrorThenUsesTheNewPassword()
        {
            var messages = new List<string>();
            var requirements = new List<string>();
            // Counts the answers given to the password-change dialog, 0 to 4; message boxes do not
            // advance it.
            int step = 0;
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server, "peter", "Peter2024");
                    Assert.True(await RestClient.DoAuthorize(0, null));
                    Assert.Equal("Peter2025x", Config.Password);
                    Assert.Equal(new[] { Strings.NoOldPassword, Strings.NoNewPassword, Strings.PasswordNotEqual }, messages);
                    Assert.Contains("At least 8 characters", requirements[0]);
                    Assert.Contains("8", requirements[1]); // the server's rule error, shown on the second opening

                    RestConn.ClearPool();
                    // Resetting the pool and the default organisation means the next DoAuthorize
                    // has to sign in again rather than reuse the earlier sign-in.
                    RestConn.DefaultOrgPk = 0;
                    Assert.True(await RestClient.DoAuthorize(0, null)); // the new password signs in
                }, form =>
                {
                    // MessageText is non-null only for a message box, so this branch records and
                    // closes the messages that the dialog's own checks raise.
                    if (Ui.MessageText(form) is string text)
                    {
                        messages.Add(text);
                        form.AcceptButton.PerformClick();        // the message's OK button, as the user closes it
                        return;
                    }
                    Assert.IsType<ChangePasswordForm>(form);
                    TextBox oldBox = Ui.Find<TextBox>(form, "edtOldPassword"), newBox = Ui.Find<TextBox>(form, "edtNewPassword"), again = Ui.Find<TextBox>(form, "edtNewPassword2");
                    // Steps 0 and 4 are the dialog's two openings, where the requirements label is
                    // read; steps 1 to 3 answer the same form again.
                    if (step == 0 || step == 4)
                        requirements.Add(Ui.Field<Label>(form, "pwdRequirementsLabel").Text);
                    else
                        Assert.True(form.Visible);               // still open after the message, once the loop has run
                    switch (step++)
                    {
                        case 1: oldBox.Text = "Peter2024"; break;                           // no new password
                        case 2: newBox.Text = "short"; again.Text = "shorter"; break;       // the two differ
                        case 3: again.Text = "short"; break;                                // the server refuses: too short
                        case 4: oldBox.Text = "Peter2024"; newBox.Text = again.Text = "Peter2025x"; break;
                    }
                    Ui.Find<Button>(form, "btnOk").PerformClick();                          // step 0: no old password
                    // After steps 0 to 2 the dialog's checks keep it open, so it is answered
                    // again. After step 3 the server refuses, and the next answer comes from the
                    // dialog's second opening.
                    if (step < 4)
                        Ui.AnswerAgain(form);
                });
        }
    }
}
