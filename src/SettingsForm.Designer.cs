namespace RestExcelAddIn
{
    partial class SettingsForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.pnlMain = new System.Windows.Forms.Panel();
            this.pnlClient = new System.Windows.Forms.Panel();
            this.lytClient = new System.Windows.Forms.TableLayoutPanel();
            this.lytHeaderServer = new System.Windows.Forms.FlowLayoutPanel();
            this.imgServer = new System.Windows.Forms.PictureBox();
            this.lblHeaderServer = new System.Windows.Forms.Label();
            this.pnlHeaderConn = new System.Windows.Forms.Panel();
            this.lblHeaderConn = new System.Windows.Forms.Label();
            this.lytInputConn = new System.Windows.Forms.TableLayoutPanel();
            this.lblUser = new System.Windows.Forms.Label();
            this.edtUser = new System.Windows.Forms.TextBox();
            this.chkSchemeHttps = new System.Windows.Forms.CheckBox();
            this.lblServer = new System.Windows.Forms.Label();
            this.edtServer = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.edtPort = new System.Windows.Forms.TextBox();
            this.lblProxyHost = new System.Windows.Forms.Label();
            this.edtProxyHost = new System.Windows.Forms.TextBox();
            this.lblProxyPort = new System.Windows.Forms.Label();
            this.edtProxyPort = new System.Windows.Forms.TextBox();
            this.btnProxy = new System.Windows.Forms.Button();
            this.lytInputConnBtns = new System.Windows.Forms.TableLayoutPanel();
            this.btnLoadClipboard = new System.Windows.Forms.Button();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.lytBottom = new System.Windows.Forms.TableLayoutPanel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.ttipSettings = new System.Windows.Forms.ToolTip(this.components);
            this.pnlMain.SuspendLayout();
            this.pnlClient.SuspendLayout();
            this.lytClient.SuspendLayout();
            this.lytHeaderServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgServer)).BeginInit();
            this.pnlHeaderConn.SuspendLayout();
            this.lytInputConn.SuspendLayout();
            this.lytInputConnBtns.SuspendLayout();
            this.lytBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.pnlClient);
            this.pnlMain.Controls.Add(this.lytBottom);
            resources.ApplyResources(this.pnlMain, "pnlMain");
            this.pnlMain.Name = "pnlMain";
            // 
            // pnlClient
            // 
            resources.ApplyResources(this.pnlClient, "pnlClient");
            this.pnlClient.BackColor = System.Drawing.SystemColors.Window;
            this.pnlClient.Controls.Add(this.lytClient);
            this.pnlClient.Name = "pnlClient";
            this.pnlClient.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlClient_Paint);
            this.pnlClient.Resize += new System.EventHandler(this.pnlClient_Resize);
            // 
            // lytClient
            // 
            resources.ApplyResources(this.lytClient, "lytClient");
            this.lytClient.Controls.Add(this.lytHeaderServer, 0, 0);
            this.lytClient.Controls.Add(this.pnlHeaderConn, 0, 1);
            this.lytClient.Controls.Add(this.lytInputConn, 0, 2);
            this.lytClient.Name = "lytClient";
            // 
            // lytHeaderServer
            // 
            resources.ApplyResources(this.lytHeaderServer, "lytHeaderServer");
            this.lytHeaderServer.Controls.Add(this.imgServer);
            this.lytHeaderServer.Controls.Add(this.lblHeaderServer);
            this.lytHeaderServer.Name = "lytHeaderServer";
            // 
            // imgServer
            // 
            resources.ApplyResources(this.imgServer, "imgServer");
            this.imgServer.Name = "imgServer";
            this.imgServer.TabStop = false;
            // 
            // lblHeaderServer
            // 
            resources.ApplyResources(this.lblHeaderServer, "lblHeaderServer");
            this.lblHeaderServer.Name = "lblHeaderServer";
            // 
            // pnlHeaderConn
            // 
            this.pnlHeaderConn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.pnlHeaderConn.Controls.Add(this.lblHeaderConn);
            resources.ApplyResources(this.pnlHeaderConn, "pnlHeaderConn");
            this.pnlHeaderConn.Name = "pnlHeaderConn";
            // 
            // lblHeaderConn
            // 
            resources.ApplyResources(this.lblHeaderConn, "lblHeaderConn");
            this.lblHeaderConn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(119)))), ((int)(((byte)(119)))));
            this.lblHeaderConn.Name = "lblHeaderConn";
            // 
            // lytInputConn
            // 
            resources.ApplyResources(this.lytInputConn, "lytInputConn");
            this.lytInputConn.Controls.Add(this.lblUser, 0, 0);
            this.lytInputConn.Controls.Add(this.edtUser, 1, 0);
            this.lytInputConn.Controls.Add(this.chkSchemeHttps, 0, 1);
            this.lytInputConn.Controls.Add(this.lblServer, 0, 2);
            this.lytInputConn.Controls.Add(this.edtServer, 1, 2);
            this.lytInputConn.Controls.Add(this.lblPort, 0, 3);
            this.lytInputConn.Controls.Add(this.edtPort, 1, 3);
            this.lytInputConn.Controls.Add(this.lblProxyHost, 0, 4);
            this.lytInputConn.Controls.Add(this.edtProxyHost, 1, 4);
            this.lytInputConn.Controls.Add(this.lblProxyPort, 0, 5);
            this.lytInputConn.Controls.Add(this.edtProxyPort, 1, 5);
            this.lytInputConn.Controls.Add(this.btnProxy, 0, 6);
            this.lytInputConn.Controls.Add(this.lytInputConnBtns, 1, 6);
            this.lytInputConn.Name = "lytInputConn";
            // 
            // lblUser
            // 
            resources.ApplyResources(this.lblUser, "lblUser");
            this.lblUser.Name = "lblUser";
            // 
            // edtUser
            // 
            resources.ApplyResources(this.edtUser, "edtUser");
            this.edtUser.Name = "edtUser";
            this.ttipSettings.SetToolTip(this.edtUser, resources.GetString("edtUser.ToolTip"));
            // 
            // chkSchemeHttps
            // 
            this.lytInputConn.SetColumnSpan(this.chkSchemeHttps, 2);
            resources.ApplyResources(this.chkSchemeHttps, "chkSchemeHttps");
            this.chkSchemeHttps.Name = "chkSchemeHttps";
            this.chkSchemeHttps.UseVisualStyleBackColor = true;
            // 
            // lblServer
            // 
            resources.ApplyResources(this.lblServer, "lblServer");
            this.lblServer.Name = "lblServer";
            // 
            // edtServer
            // 
            resources.ApplyResources(this.edtServer, "edtServer");
            this.edtServer.Name = "edtServer";
            this.ttipSettings.SetToolTip(this.edtServer, resources.GetString("edtServer.ToolTip"));
            // 
            // lblPort
            // 
            resources.ApplyResources(this.lblPort, "lblPort");
            this.lblPort.Name = "lblPort";
            // 
            // edtPort
            // 
            resources.ApplyResources(this.edtPort, "edtPort");
            this.edtPort.Name = "edtPort";
            this.ttipSettings.SetToolTip(this.edtPort, resources.GetString("edtPort.ToolTip"));
            this.edtPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtPort_KeyPress);
            // 
            // lblProxyHost
            // 
            resources.ApplyResources(this.lblProxyHost, "lblProxyHost");
            this.lblProxyHost.Name = "lblProxyHost";
            // 
            // edtProxyHost
            // 
            resources.ApplyResources(this.edtProxyHost, "edtProxyHost");
            this.edtProxyHost.Name = "edtProxyHost";
            this.ttipSettings.SetToolTip(this.edtProxyHost, resources.GetString("edtProxyHost.ToolTip"));
            // 
            // lblProxyPort
            // 
            resources.ApplyResources(this.lblProxyPort, "lblProxyPort");
            this.lblProxyPort.Name = "lblProxyPort";
            // 
            // edtProxyPort
            // 
            resources.ApplyResources(this.edtProxyPort, "edtProxyPort");
            this.edtProxyPort.Name = "edtProxyPort";
            this.ttipSettings.SetToolTip(this.edtProxyPort, resources.GetString("edtProxyPort.ToolTip"));
            // 
            // btnProxy
            // 
            resources.ApplyResources(this.btnProxy, "btnProxy");
            this.btnProxy.Name = "btnProxy";
            this.ttipSettings.SetToolTip(this.btnProxy, resources.GetString("btnProxy.ToolTip"));
            this.btnProxy.UseVisualStyleBackColor = true;
            this.btnProxy.Click += new System.EventHandler(this.btnProxy_Click);
            // 
            // lytInputConnBtns
            // 
            resources.ApplyResources(this.lytInputConnBtns, "lytInputConnBtns");
            this.lytInputConnBtns.Controls.Add(this.btnLoadClipboard, 0, 0);
            this.lytInputConnBtns.Controls.Add(this.btnTestConnection, 1, 0);
            this.lytInputConnBtns.Name = "lytInputConnBtns";
            // 
            // btnLoadClipboard
            // 
            resources.ApplyResources(this.btnLoadClipboard, "btnLoadClipboard");
            this.btnLoadClipboard.Name = "btnLoadClipboard";
            this.ttipSettings.SetToolTip(this.btnLoadClipboard, resources.GetString("btnLoadClipboard.ToolTip"));
            this.btnLoadClipboard.UseVisualStyleBackColor = true;
            this.btnLoadClipboard.Click += new System.EventHandler(this.btnLoadClipboard_Click);
            // 
            // btnTestConnection
            // 
            resources.ApplyResources(this.btnTestConnection, "btnTestConnection");
            this.btnTestConnection.Name = "btnTestConnection";
            this.ttipSettings.SetToolTip(this.btnTestConnection, resources.GetString("btnTestConnection.ToolTip"));
            this.btnTestConnection.UseVisualStyleBackColor = true;
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // lytBottom
            // 
            resources.ApplyResources(this.lytBottom, "lytBottom");
            this.lytBottom.Controls.Add(this.btnCancel, 2, 0);
            this.lytBottom.Controls.Add(this.btnOK, 1, 0);
            this.lytBottom.Controls.Add(this.btnHelp, 0, 0);
            this.lytBottom.Name = "lytBottom";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // ttipSettings
            // 
            this.ttipSettings.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ttipSettings.Popup += new System.Windows.Forms.PopupEventHandler(this.ttipSettings_Popup);
            // 
            // SettingsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlClient.ResumeLayout(false);
            this.lytClient.ResumeLayout(false);
            this.lytClient.PerformLayout();
            this.lytHeaderServer.ResumeLayout(false);
            this.lytHeaderServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgServer)).EndInit();
            this.pnlHeaderConn.ResumeLayout(false);
            this.lytInputConn.ResumeLayout(false);
            this.lytInputConn.PerformLayout();
            this.lytInputConnBtns.ResumeLayout(false);
            this.lytInputConnBtns.PerformLayout();
            this.lytBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.TableLayoutPanel lytBottom;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Panel pnlClient;
        private System.Windows.Forms.TableLayoutPanel lytClient;
        private System.Windows.Forms.FlowLayoutPanel lytHeaderServer;
        private System.Windows.Forms.Panel pnlHeaderConn;
        private System.Windows.Forms.PictureBox imgServer;
        private System.Windows.Forms.Label lblHeaderServer;
        private System.Windows.Forms.Label lblHeaderConn;
        private System.Windows.Forms.TableLayoutPanel lytInputConn;
        private System.Windows.Forms.TextBox edtUser;
        private System.Windows.Forms.TextBox edtPort;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.TextBox edtServer;
        private System.Windows.Forms.Label lblProxyHost;
        private System.Windows.Forms.TextBox edtProxyPort;
        private System.Windows.Forms.TextBox edtProxyHost;
        private System.Windows.Forms.Label lblProxyPort;
        private System.Windows.Forms.Button btnProxy;
        private System.Windows.Forms.TableLayoutPanel lytInputConnBtns;
        private System.Windows.Forms.Button btnLoadClipboard;
        private System.Windows.Forms.Button btnTestConnection;
        private System.Windows.Forms.ToolTip ttipSettings;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.CheckBox chkSchemeHttps;
    }
}
