namespace RestExcelAddIn
{
    partial class LoginForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox edtName;
        private System.Windows.Forms.TextBox edtPassword;
        private System.Windows.Forms.PictureBox imgHorizon;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel slblLanguage;
        private System.Windows.Forms.ToolStripStatusLabel lblFailedLoginAttempts;
        private System.Windows.Forms.ToolStripStatusLabel lblDummy;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this.btnOk = new System.Windows.Forms.Button();
            this.lblName = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.edtName = new System.Windows.Forms.TextBox();
            this.edtPassword = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.slblLanguage = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblDummy = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblFailedLoginAttempts = new System.Windows.Forms.ToolStripStatusLabel();
            this.imgHorizon = new System.Windows.Forms.PictureBox();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgHorizon)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // lblName
            // 
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.Name = "lblName";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // edtName
            // 
            resources.ApplyResources(this.edtName, "edtName");
            this.edtName.Name = "edtName";
            // 
            // edtPassword
            // 
            resources.ApplyResources(this.edtPassword, "edtPassword");
            this.edtPassword.Name = "edtPassword";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.slblLanguage,
            this.lblDummy,
            this.lblFailedLoginAttempts});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // slblLanguage
            // 
            this.slblLanguage.Image = global::RestExcelAddIn.Properties.Resources.FLAG_GB;
            this.slblLanguage.Name = "slblLanguage";
            resources.ApplyResources(this.slblLanguage, "slblLanguage");
            // 
            // lblDummy
            // 
            this.lblDummy.Name = "lblDummy";
            resources.ApplyResources(this.lblDummy, "lblDummy");
            this.lblDummy.Spring = true;
            // 
            // lblFailedLoginAttempts
            // 
            this.lblFailedLoginAttempts.Name = "lblFailedLoginAttempts";
            resources.ApplyResources(this.lblFailedLoginAttempts, "lblFailedLoginAttempts");
            // 
            // imgHorizon
            // 
            this.imgHorizon.Image = global::RestExcelAddIn.Properties.Resources.JALVODEX20_Icon;
            resources.ApplyResources(this.imgHorizon, "imgHorizon");
            this.imgHorizon.Name = "imgHorizon";
            this.imgHorizon.TabStop = false;
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.imgHorizon);
            this.Controls.Add(this.edtPassword);
            this.Controls.Add(this.edtName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "LoginForm";
            this.ShowIcon = false;
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgHorizon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
