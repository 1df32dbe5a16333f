/*
 * Shows rich-text help as read-only text in a fixed-size dialog without minimize or maximize
 * boxes. Its single button closes the form, and because that button is the form's CancelButton,
 * Escape closes it too.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RestExcelAddIn
{
    public class frmHelp : Form
    {
        private IContainer components;
        private RichTextBox rtbHelp;
        private TableLayoutPanel lytBottom;
        private Button btnCancel;

        public frmHelp(string rtf)
        {
            // The culture must be set before InitializeComponent, because ApplyResources picks
            // localized texts for the current UI culture.
            Config.SetCurrentUICulture();
            InitializeComponent();
            rtbHelp.Rtf = rtf;
            // The text is loaded first and only then locked, so the user can read and select it
            // but not edit it.
            rtbHelp.ReadOnly = true;
        }


        private void frmHelp_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmHelp));
            rtbHelp = new RichTextBox();
            lytBottom = new TableLayoutPanel();
            btnCancel = new Button();
            lytBottom.SuspendLayout();
            SuspendLayout();
            // 
            // rtbHelp
            // 
            resources.ApplyResources(rtbHelp, "rtbHelp");
            rtbHelp.Name = "rtbHelp";
            // 
            // lytBottom
            // 
            resources.ApplyResources(lytBottom, "lytBottom");
            lytBottom.Controls.Add(btnCancel, 2, 0);
            lytBottom.Name = "lytBottom";
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            Controls.Add(rtbHelp);
            Controls.Add(lytBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmHelp";
            KeyDown += new KeyEventHandler(frmHelp_KeyDown);
            lytBottom.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
