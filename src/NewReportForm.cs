/*
 * Asks the user how to insert a report when the worksheet already holds data and nothing is
 * selected. Each button returns its choice as a dialog result: OK for a new page, Ignore for
 * replacing, and Cancel for cancelling, which Escape also gives. The message names the report in
 * bold between the localized texts.
 */
using RestExcelAddIn.Helpers;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RestExcelAddIn
{
    /// <summary>
    /// Форма для запроса у пользователя действия при вставке отчета. В случае, когда на рабочем листе есть данные и ничего не выделено.
    /// </summary>
    public class NewReportForm : System.Windows.Forms.Form
    {
        private IContainer components;
        private System.Windows.Forms.FlowLayoutPanel lytHeaderServer;
        private System.Windows.Forms.PictureBox imgWorksheet;
        private System.Windows.Forms.Label lblWarning;
        private System.Windows.Forms.TableLayoutPanel lytBottom;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnReplace;
        private System.Windows.Forms.Panel pnlClient;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Button btnInNewPage;
        private System.Windows.Forms.RichTextBox txtWarning;

        public NewReportForm(string reportName) :base()
        {
            Config.SetCurrentUICulture();
            InitializeComponent();
            imgWorksheet.Image = PictureHelpers.GetImageMso("QuickTablesInsertGallery",
                32, 32);
            // Clear removes any text loaded from resources before the message is assembled.
            txtWarning.Clear();
            txtWarning.AppendText(Strings.NewReportMsg0);
            // A font set at the end of the text applies to what is appended next. So only the
            // quoted report name is bold, and the font is reset to regular right after it.
            txtWarning.SelectionFont = new System.Drawing.Font(
                        txtWarning.Font, System.Drawing.FontStyle.Bold);
            // The name is wrapped in quotes with a space on each side so it stands apart from the
            // surrounding texts.
            txtWarning.AppendText(" \"" + reportName + "\" "); // Имя отчета
            txtWarning.SelectionFont = new System.Drawing.Font(
                        txtWarning.Font, System.Drawing.FontStyle.Regular);
            txtWarning.AppendText(Strings.NewReportMsg1 + "\n");
            txtWarning.AppendText(Strings.NewReportMsg2);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the icon and message above a row of three buttons, each with its own
        /// DialogResult. Cancel is also the form's CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(NewReportForm));
            lytHeaderServer = new FlowLayoutPanel();
            lblWarning = new Label();
            txtWarning = new RichTextBox();
            lytBottom = new TableLayoutPanel();
            btnCancel = new Button();
            btnReplace = new Button();
            btnInNewPage = new Button();
            pnlClient = new Panel();
            pnlMain = new Panel();
            imgWorksheet = new PictureBox();
            lytHeaderServer.SuspendLayout();
            lytBottom.SuspendLayout();
            pnlClient.SuspendLayout();
            pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)imgWorksheet).BeginInit();
            SuspendLayout();
            // 
            // lytHeaderServer
            // 
            resources.ApplyResources(lytHeaderServer, "lytHeaderServer");
            lytHeaderServer.Controls.Add(imgWorksheet);
            lytHeaderServer.Controls.Add(lblWarning);
            lytHeaderServer.Controls.Add(txtWarning);
            lytHeaderServer.Name = "lytHeaderServer";
            // 
            // imgWorksheet
            // 
            resources.ApplyResources(imgWorksheet, "imgWorksheet");
            imgWorksheet.Name = "imgWorksheet";
            imgWorksheet.TabStop = false;
            // 
            // lblWarning
            // 
            resources.ApplyResources(lblWarning, "lblWarning");
            lblWarning.Name = "lblWarning";
            // 
            // txtWarning
            // 
            resources.ApplyResources(txtWarning, "txtWarning");
            txtWarning.BackColor = SystemColors.Window;
            txtWarning.BorderStyle = BorderStyle.None;
            txtWarning.Name = "txtWarning";
            txtWarning.ReadOnly = true;
            txtWarning.TabStop = false;
            // 
            // lytBottom
            // 
            resources.ApplyResources(lytBottom, "lytBottom");
            lytBottom.Controls.Add(btnCancel, 2, 0);
            lytBottom.Controls.Add(btnReplace, 1, 0);
            lytBottom.Controls.Add(btnInNewPage, 0, 0);
            lytBottom.Name = "lytBottom";
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Image = global::RestExcelAddIn.Properties.Resources.CloseComparison;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnReplace
            // 
            resources.ApplyResources(btnReplace, "btnReplace");
            btnReplace.DialogResult = DialogResult.Ignore;
            btnReplace.Image = global::RestExcelAddIn.Properties.Resources.TablesMore;
            btnReplace.Name = "btnReplace";
            btnReplace.UseVisualStyleBackColor = true;
            // 
            // btnInNewPage
            // 
            resources.ApplyResources(btnInNewPage, "btnInNewPage");
            btnInNewPage.DialogResult = DialogResult.OK;
            btnInNewPage.Image = global::RestExcelAddIn.Properties.Resources.NewTableStyle2;
            btnInNewPage.Name = "btnInNewPage";
            btnInNewPage.UseVisualStyleBackColor = true;
            // 
            // pnlClient
            // 
            resources.ApplyResources(pnlClient, "pnlClient");
            pnlClient.BackColor = SystemColors.Window;
            pnlClient.Controls.Add(lytHeaderServer);
            pnlClient.Name = "pnlClient";
            // 
            // pnlMain
            // 
            resources.ApplyResources(pnlMain, "pnlMain");
            pnlMain.Controls.Add(pnlClient);
            pnlMain.Controls.Add(lytBottom);
            pnlMain.Name = "pnlMain";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            Controls.Add(pnlMain);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NewReportForm";
            lytHeaderServer.ResumeLayout(false);
            lytHeaderServer.PerformLayout();
            lytBottom.ResumeLayout(false);
            pnlClient.ResumeLayout(false);
            pnlClient.PerformLayout();
            pnlMain.ResumeLayout(false);
            pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)imgWorksheet).EndInit();
            ResumeLayout(false);

        }
    }
}
