namespace RestExcelAddIn
{
    partial class FromRestForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                palette.Dispose();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FromRestForm));
            this.lytMain = new System.Windows.Forms.TableLayoutPanel();
            this.tcParams = new System.Windows.Forms.TabControl();
            this.toolReports = new System.Windows.Forms.ToolStrip();
            this.btnRefreshReports = new System.Windows.Forms.ToolStripButton();
            this.toolParams = new System.Windows.Forms.ToolStrip();
            this.btnRefreshGrid = new System.Windows.Forms.ToolStripButton();
            this.Separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.lblStartTable = new System.Windows.Forms.ToolStripLabel();
            this.txtStartTable = new System.Windows.Forms.ToolStripTextBox();
            this.Separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tvwReports = new System.Windows.Forms.TreeView();
            this.imlREXSkati = new System.Windows.Forms.ImageList(this.components);
            this.lytMain.SuspendLayout();
            this.toolReports.SuspendLayout();
            this.toolParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // lytMain
            // 
            resources.ApplyResources(this.lytMain, "lytMain");
            this.lytMain.Controls.Add(this.tcParams, 1, 1);
            this.lytMain.Controls.Add(this.toolReports, 0, 0);
            this.lytMain.Controls.Add(this.toolParams, 1, 0);
            this.lytMain.Controls.Add(this.tvwReports, 0, 1);
            this.lytMain.Name = "lytMain";
            // 
            // tcParams
            // 
            resources.ApplyResources(this.tcParams, "tcParams");
            this.tcParams.Multiline = true;
            this.tcParams.Name = "tcParams";
            this.tcParams.SelectedIndex = 0;
            // 
            // toolReports
            // 
            this.toolReports.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolReports.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRefreshReports});
            resources.ApplyResources(this.toolReports, "toolReports");
            this.toolReports.Name = "toolReports";
            // 
            // btnRefreshReports
            // 
            this.btnRefreshReports.Image = global::RestExcelAddIn.Properties.Resources.BusinessDataSyncWithLocalCache;
            resources.ApplyResources(this.btnRefreshReports, "btnRefreshReports");
            this.btnRefreshReports.Name = "btnRefreshReports";
            this.btnRefreshReports.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
            this.btnRefreshReports.Click += new System.EventHandler(this.btnRefreshReports_Click);
            // 
            // toolParams
            // 
            this.toolParams.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolParams.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRefreshGrid,
            this.Separator1,
            this.lblStartTable,
            this.txtStartTable,
            this.Separator2});
            resources.ApplyResources(this.toolParams, "toolParams");
            this.toolParams.Name = "toolParams";
            // 
            // btnRefreshGrid
            // 
            this.btnRefreshGrid.Image = global::RestExcelAddIn.Properties.Resources.TableSharePointListsRefreshList;
            resources.ApplyResources(this.btnRefreshGrid, "btnRefreshGrid");
            this.btnRefreshGrid.Name = "btnRefreshGrid";
            this.btnRefreshGrid.Click += new System.EventHandler(this.btnRefreshGrid_Click);
            // 
            // Separator1
            // 
            this.Separator1.Name = "Separator1";
            resources.ApplyResources(this.Separator1, "Separator1");
            // 
            // lblStartTable
            // 
            this.lblStartTable.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.lblStartTable.Name = "lblStartTable";
            resources.ApplyResources(this.lblStartTable, "lblStartTable");
            // 
            // txtStartTable
            // 
            this.txtStartTable.Name = "txtStartTable";
            resources.ApplyResources(this.txtStartTable, "txtStartTable");
            // 
            // Separator2
            // 
            this.Separator2.Name = "Separator2";
            resources.ApplyResources(this.Separator2, "Separator2");
            // 
            // tvwReports
            // 
            resources.ApplyResources(this.tvwReports, "tvwReports");
            this.tvwReports.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.tvwReports.HideSelection = false;
            this.tvwReports.Name = "tvwReports";
            this.tvwReports.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwReports_BeforeCollapse);
            this.tvwReports.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwReports_BeforeExpand);
            this.tvwReports.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.tvwReports_DrawNode);
            this.tvwReports.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwReports_BeforeSelect);
            this.tvwReports.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwReports_AfterSelect);
            // 
            // imlREXSkati
            // 
            this.imlREXSkati.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this.imlREXSkati, "imlREXSkati");
            this.imlREXSkati.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lytMain);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "FromRestForm";
            this.ShowIcon = false;
            this.Shown += new System.EventHandler(this.FromRestForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FromRestForm_KeyDown);
            this.lytMain.ResumeLayout(false);
            this.lytMain.PerformLayout();
            this.toolReports.ResumeLayout(false);
            this.toolReports.PerformLayout();
            this.toolParams.ResumeLayout(false);
            this.toolParams.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.TableLayoutPanel lytMain;
        private System.Windows.Forms.ToolStrip toolReports;
        private System.Windows.Forms.ToolStripButton btnRefreshReports;
        private System.Windows.Forms.ToolStrip toolParams;
        private System.Windows.Forms.ToolStripButton btnRefreshGrid;
        private System.Windows.Forms.ToolStripSeparator Separator1;
        private System.Windows.Forms.TreeView tvwReports;
        private System.Windows.Forms.ToolStripLabel lblStartTable;
        private System.Windows.Forms.ToolStripTextBox txtStartTable;
        private System.Windows.Forms.ToolStripSeparator Separator2;
        private System.Windows.Forms.TabControl tcParams;
        private System.Windows.Forms.ImageList imlREXSkati;
    }
}
