namespace RestExcelAddIn
{
    partial class PropsUserControl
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
            this.tcParams = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // tcParams
            // 
            this.tcParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcParams.Location = new System.Drawing.Point(2, 10);
            this.tcParams.Multiline = true;
            this.tcParams.Name = "tcParams";
            this.tcParams.SelectedIndex = 0;
            this.tcParams.Size = new System.Drawing.Size(396, 559);
            this.tcParams.TabIndex = 0;
            // 
            // PropsUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.tcParams);
            this.Name = "PropsUserControl";
            this.Padding = new System.Windows.Forms.Padding(2, 10, 2, 2);
            this.Size = new System.Drawing.Size(400, 571);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tcParams;
        internal Microsoft.Office.Tools.CustomTaskPane PropsPane;
    }
}
