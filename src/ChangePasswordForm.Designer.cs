namespace RestExcelAddIn
{
    partial class ChangePasswordForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangePasswordForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.edtNewPassword = new System.Windows.Forms.TextBox();
            this.lblNewPassword = new System.Windows.Forms.Label();
            this.edtOldPassword = new System.Windows.Forms.TextBox();
            this.lblOldPassword = new System.Windows.Forms.Label();
            this.pwdRequirementsLabel = new System.Windows.Forms.Label();
            this.imgHorizon = new System.Windows.Forms.PictureBox();
            this.edtNewPassword2 = new System.Windows.Forms.TextBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblDummy = new System.Windows.Forms.ToolStripStatusLabel();
            ((System.ComponentModel.ISupportInitialize)(this.imgHorizon)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // edtNewPassword
            // 
            resources.ApplyResources(this.edtNewPassword, "edtNewPassword");
            this.edtNewPassword.Name = "edtNewPassword";
            // 
            // lblNewPassword
            // 
            resources.ApplyResources(this.lblNewPassword, "lblNewPassword");
            this.lblNewPassword.Name = "lblNewPassword";
            // 
            // edtOldPassword
            // 
            resources.ApplyResources(this.edtOldPassword, "edtOldPassword");
            this.edtOldPassword.Name = "edtOldPassword";
            // 
            // lblOldPassword
            // 
            resources.ApplyResources(this.lblOldPassword, "lblOldPassword");
            this.lblOldPassword.Name = "lblOldPassword";
            // 
            // pwdRequirementsLabel
            // 
            resources.ApplyResources(this.pwdRequirementsLabel, "pwdRequirementsLabel");
            this.pwdRequirementsLabel.Name = "pwdRequirementsLabel";
            // 
            // imgHorizon
            // 
            this.imgHorizon.Image = global::RestExcelAddIn.Properties.Resources.JALVODEX20_Icon;
            resources.ApplyResources(this.imgHorizon, "imgHorizon");
            this.imgHorizon.Name = "imgHorizon";
            this.imgHorizon.TabStop = false;
            // 
            // edtNewPassword2
            // 
            resources.ApplyResources(this.edtNewPassword2, "edtNewPassword2");
            this.edtNewPassword2.Name = "edtNewPassword2";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblDummy});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // lblDummy
            // 
            this.lblDummy.Name = "lblDummy";
            resources.ApplyResources(this.lblDummy, "lblDummy");
            this.lblDummy.Spring = true;
            // 
            // ChangePasswordForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.edtNewPassword2);
            this.Controls.Add(this.imgHorizon);
            this.Controls.Add(this.pwdRequirementsLabel);
            this.Controls.Add(this.edtOldPassword);
            this.Controls.Add(this.lblOldPassword);
            this.Controls.Add(this.edtNewPassword);
            this.Controls.Add(this.lblNewPassword);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ChangePasswordForm";
            this.ShowIcon = false;
            ((System.ComponentModel.ISupportInitialize)(this.imgHorizon)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.TextBox edtNewPassword;
        private System.Windows.Forms.Label lblNewPassword;
        private System.Windows.Forms.TextBox edtOldPassword;
        private System.Windows.Forms.Label lblOldPassword;
        private System.Windows.Forms.Label pwdRequirementsLabel;
        private System.Windows.Forms.PictureBox imgHorizon;
        private System.Windows.Forms.TextBox edtNewPassword2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblDummy;
    }
}
