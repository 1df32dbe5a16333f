namespace RestExcelAddIn
{
    partial class ConnStatusWin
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnStatusWin));
            this.statMain = new System.Windows.Forms.StatusStrip();
            this.lblUserLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblUserTxt = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblQuery = new SpringLabel();
            this.lblElementsProcessedLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblElementsProcessedTxt = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblStatusTxt = new System.Windows.Forms.ToolStripStatusLabel();
            this.picBoxView = new System.Windows.Forms.PictureBox();
            this.btnStop = new System.Windows.Forms.Button();
            this.pnlStop = new System.Windows.Forms.Panel();
            this.statMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxView)).BeginInit();
            this.pnlStop.SuspendLayout();
            this.SuspendLayout();
            // 
            // statMain
            // 
            this.statMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblUserLabel,
            this.lblUserTxt,
            this.lblQuery,
            this.lblElementsProcessedLabel,
            this.lblElementsProcessedTxt,
            this.lblStatusLabel,
            this.lblStatusTxt});
            resources.ApplyResources(this.statMain, "statMain");
            this.statMain.Name = "statMain";
            this.statMain.ShowItemToolTips = true;
            // 
            // lblUserLabel
            // 
            this.lblUserLabel.BackColor = System.Drawing.SystemColors.Control;
            this.lblUserLabel.Name = "lblUserLabel";
            resources.ApplyResources(this.lblUserLabel, "lblUserLabel");
            // 
            // lblUserTxt
            // 
            this.lblUserTxt.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.lblUserTxt.Name = "lblUserTxt";
            resources.ApplyResources(this.lblUserTxt, "lblUserTxt");
            // 
            // lblQuery
            // 
            this.lblQuery.BackColor = System.Drawing.SystemColors.Window;
            this.lblQuery.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.lblQuery.Margin = new System.Windows.Forms.Padding(4, 3, 4, 2);
            this.lblQuery.Name = "lblQuery";
            resources.ApplyResources(this.lblQuery, "lblQuery");
            this.lblQuery.Spring = true;
            // 
            // lblElementsProcessedLabel
            // 
            this.lblElementsProcessedLabel.BackColor = System.Drawing.SystemColors.Control;
            this.lblElementsProcessedLabel.Name = "lblElementsProcessedLabel";
            resources.ApplyResources(this.lblElementsProcessedLabel, "lblElementsProcessedLabel");
            // 
            // lblElementsProcessedTxt
            // 
            this.lblElementsProcessedTxt.BackColor = System.Drawing.SystemColors.Window;
            this.lblElementsProcessedTxt.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.lblElementsProcessedTxt.Name = "lblElementsProcessedTxt";
            resources.ApplyResources(this.lblElementsProcessedTxt, "lblElementsProcessedTxt");
            // 
            // lblStatusLabel
            // 
            this.lblStatusLabel.BackColor = System.Drawing.SystemColors.Control;
            this.lblStatusLabel.Margin = new System.Windows.Forms.Padding(4, 3, 0, 2);
            this.lblStatusLabel.Name = "lblStatusLabel";
            resources.ApplyResources(this.lblStatusLabel, "lblStatusLabel");
            // 
            // lblStatusTxt
            // 
            this.lblStatusTxt.BackColor = System.Drawing.SystemColors.Window;
            this.lblStatusTxt.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.lblStatusTxt.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblStatusTxt.Name = "lblStatusTxt";
            resources.ApplyResources(this.lblStatusTxt, "lblStatusTxt");
            // 
            // picBoxView
            // 
            this.picBoxView.Image = global::RestExcelAddIn.Properties.Resources.ExcelERP;
            resources.ApplyResources(this.picBoxView, "picBoxView");
            this.picBoxView.Name = "picBoxView";
            this.picBoxView.TabStop = false;
            // 
            // btnStop
            // 
            resources.ApplyResources(this.btnStop, "btnStop");
            this.btnStop.BackColor = System.Drawing.SystemColors.Window;
            this.btnStop.Image = global::RestExcelAddIn.Properties.Resources.DisconnectFromServer;
            this.btnStop.Name = "btnStop";
            this.btnStop.UseVisualStyleBackColor = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // pnlStop
            // 
            this.pnlStop.Controls.Add(this.btnStop);
            resources.ApplyResources(this.pnlStop, "pnlStop");
            this.pnlStop.Name = "pnlStop";
            this.pnlStop.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlStop_Paint);
            // 
            // ConnStatusWin
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ControlBox = false;
            this.Controls.Add(this.pnlStop);
            this.Controls.Add(this.picBoxView);
            this.Controls.Add(this.statMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnStatus";
            this.ShowIcon = false;
            this.statMain.ResumeLayout(false);
            this.statMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxView)).EndInit();
            this.pnlStop.ResumeLayout(false);
            this.pnlStop.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.StatusStrip statMain;
        private System.Windows.Forms.ToolStripStatusLabel lblUserLabel;
        private System.Windows.Forms.ToolStripStatusLabel lblUserTxt;
        private SpringLabel lblQuery;
        private System.Windows.Forms.ToolStripStatusLabel lblElementsProcessedLabel;
        private System.Windows.Forms.ToolStripStatusLabel lblElementsProcessedTxt;
        private System.Windows.Forms.ToolStripStatusLabel lblStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel lblStatusTxt;
        private System.Windows.Forms.PictureBox picBoxView;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Panel pnlStop;
    }
}
