/*
 * Collects the old password and the new password typed twice, and shows either an error message or
 * the password requirements. The OK button closes the dialog only after its checks pass; the
 * caller then reads oldPwd and newPwd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.Properties;
using static System.Web.WebPages.StringExtensions;

namespace RestExcelAddIn
{
    public partial class ChangePasswordForm : Form
    {
        /// <summary>
        /// The raw text of the boxes; the confirmation box is not exposed.
        /// </summary>
        public string oldPwd { get => edtOldPassword.Text; }
        public string newPwd { get => edtNewPassword.Text; }

        public ChangePasswordForm(List<RESTPasswordRequirement> passwordRequirements, string errorMessage)
        {
            Config.SetCurrentUICulture();
            InitializeComponent();
            // IsEmpty is true for null or empty text. A non-empty error message takes priority;
            // otherwise each requirement's userText goes on its own line.
            if (!errorMessage.IsEmpty())
            {
                pwdRequirementsLabel.Text = errorMessage;
            }
            else
            {
                pwdRequirementsLabel.Text = string.Join("\r\n", passwordRequirements.Select(item => item.userText).ToArray());
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (edtOldPassword.Text.IsEmpty())
            {
                MessageBox.Show(this, Strings.NoOldPassword, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (edtNewPassword.Text.IsEmpty())
            {
                MessageBox.Show(this, Strings.NoNewPassword, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The checks run in order and report only the first failure; this comparison is
            // ordinal and case-sensitive.
            if (!edtNewPassword.Text.Equals(edtNewPassword2.Text))
            {
                MessageBox.Show(this, Strings.PasswordNotEqual, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // btnOk carries no DialogResult, so the form stays open after an error; setting OK here
            // closes it (under Mono a button's DialogResult.OK closes the form even when the handler
            // sets None afterwards).
            DialogResult = DialogResult.OK;
        }
    }
}
