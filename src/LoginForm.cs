/*
 * Builds the sign-in dialog. It fills in any known user name, shows the current language with its
 * flag, and reports a server error or a count of failed attempts. The caller reads User and
 * Password after the dialog closes.
 */
using System;
using System.Windows.Forms;

namespace RestExcelAddIn
{
    public partial class LoginForm : Form
    {
        /// <summary>
        /// Both arrays are indexed by (int)Config.Lang, so their entries must stay in the same
        /// order as each other and as those values.
        /// </summary>
        private string[] languages => new[] { Strings.Latvian, Strings.English, Strings.Estonian, Strings.Lithuanian };
        private string[] flags = { nameof(Properties.Resources.FLAG_LV), nameof(Properties.Resources.FLAG_GB), nameof(Properties.Resources.FLAG_EE), nameof(Properties.Resources.FLAG_LT) };
        
        /// <summary>
        /// A non-empty errorMsg is shown ahead of the count. For example, "Timeout" with 2 failures
        /// shows "Timeout (2x)", and a count of 0 shows "(0x)".
        /// </summary>
        public LoginForm(string user, int failuresCount, string errorMsg)
        {
            // This runs before InitializeComponent because the ApplyResources calls in that method
            // read the thread's UI culture.
            Config.SetCurrentUICulture();
            InitializeComponent();
            
            edtName.Text = user;
            slblLanguage.Text = languages[(int)Config.Lang];
            // The image is found by its resource name. For example, index 1 gives "FLAG_GB".
            slblLanguage.Image = (System.Drawing.Image)Properties.Resources.ResourceManager.GetObject(flags[(int)Config.Lang]);
            
            // Unified error handling - prioritize custom error messages
            if (!string.IsNullOrEmpty(errorMsg))
            {
                // Custom error message provided
                lblFailedLoginAttempts.Text = $"{errorMsg} ({failuresCount}x)";
            }
            else if (failuresCount != 0)
            {
                // Regular failed login attempts
                lblFailedLoginAttempts.Text = string.Format(Strings.FailedLoginAttempts, failuresCount);
            }
            else
            {
                lblFailedLoginAttempts.Text = "";
            }

            // A name made only of whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(user))
            {
                edtName.TabIndex = 0;
                edtPassword.TabIndex = 1;
                btnOk.TabIndex = 2;
                btnCancel.TabIndex = 3;
            }
            else
            {
                // With a known name, the password box takes TabIndex 0, so it gets focus first.
                edtName.TabIndex = 3;
                edtPassword.TabIndex = 0;
                btnOk.TabIndex = 1;
                btnCancel.TabIndex = 2;
            }
        }
        
        public String User { get { return edtName.Text; } }
        public String Password { get { return edtPassword.Text; } }
    }
}
