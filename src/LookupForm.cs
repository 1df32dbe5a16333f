/*
 * Lets the user pick one row from a table loaded from the server and writes that choice back into
 * the filter parameter passed in. Once the form is shown, the table is loaded through a RestClient
 * bound to the organization and then bound to the grid. Column widths are then set from the
 * table's column metadata. OK, double-click or Enter turns the current row's key into a reference,
 * looks up its title and fills the parameter's reference, title and value before closing with OK.
 * Escape or Cancel close with Cancel and leave the parameter untouched.
 */
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTParsers;
using RestExcelAddIn.RESTWadl;
using RestExcelAddIn.RESTXsd;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace RestExcelAddIn
{
    public class LookupForm : Form
    {
        /// <summary>
        /// Organization key, used both for the client and for the title lookup when a row is
        /// confirmed.
        /// </summary>
        private int orgPk;
        /// <summary>
        /// The parameter supplies the lookup to load and receives the chosen reference, title and
        /// value.
        /// </summary>
        private WadlFilterParam param;
        private RestClient client;
        /// <summary>
        /// Средняя ширина одного символа.
        /// </summary>
        private int averageCharWidth;
        /// <summary>
        /// Максимальная ширина столбца.
        /// </summary>
        private static int maxColWidth = 500;
        /// <summary>
        /// Ранее созданный стиль с выравниванием текста по левому краю.
        /// </summary>
        private DataGridViewCellStyle leftAlignedStyle;
        /// <summary>
        /// Ранее созданный стиль с выравниванием текста по правому краю.
        /// </summary>
        private DataGridViewCellStyle rightAlignedStyle;

        private IContainer components;
        private ToolStrip toolLookup;
        private ToolStripButton btnRefreshData;
        private DataGridView grdLookup;
        private ToolStripButton btnCancel;
        private ToolStripButton btnOk;

        public LookupForm(int orgPk, WadlFilterParam param)
        {
            // Set before InitializeComponent so ApplyResources loads the texts for this culture.
            Config.SetCurrentUICulture();
            InitializeComponent();
            this.orgPk = orgPk;
            this.param = param;
            this.client = new RestClient(orgPk);
            this.averageCharWidth = AverageCharWidth();

            this.leftAlignedStyle = new DataGridViewCellStyle()
            {
                Alignment = DataGridViewContentAlignment.MiddleLeft
            };
            this.rightAlignedStyle = new DataGridViewCellStyle()
            {
                Alignment = DataGridViewContentAlignment.MiddleRight
            };

            // With header visual styles on, the colors set below would not show, so they are
            // turned off first.
            grdLookup.EnableHeadersVisualStyles = false;
            DataGridViewCellStyle columnHeaderStyle = grdLookup.ColumnHeadersDefaultCellStyle;
            columnHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            columnHeaderStyle.ForeColor = Color.White;
            columnHeaderStyle.BackColor = Color.FromArgb(91, 155, 213);
            // Keeps the header font's family and size and only adds bold.
            columnHeaderStyle.Font = new Font(columnHeaderStyle.Font, columnHeaderStyle.Font.Style | FontStyle.Bold);

            DataGridViewCellStyle style = grdLookup.DefaultCellStyle;
            style.SelectionBackColor = Color.FromArgb(198, 198, 198);
            style.SelectionForeColor = Color.Black;

            DataGridViewCellStyle alternatingStyle = grdLookup.AlternatingRowsDefaultCellStyle;
            alternatingStyle.BackColor = Color.FromArgb(221, 235, 247);
            alternatingStyle.SelectionBackColor = Color.FromArgb(172, 182, 192);
            alternatingStyle.SelectionForeColor = Color.Black;
        }

        /// <summary>
        /// Средняя ширина одного символа.
        /// </summary>
        private int AverageCharWidth()
        {
            // Without visual styles (Mono) the average is measured from the grid's font.
            if (!System.Windows.Forms.VisualStyles.VisualStyleRenderer.IsSupported)
                return TextRenderer.MeasureText("abcdefghijklmnopqrstuvwxyz", grdLookup.Font).Width / 26;
            // The average comes from the text metrics of the current visual style's header item,
            // so widths match header text.
            System.Windows.Forms.VisualStyles.VisualStyleRenderer visualStyleRenderer = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Header.Item.Normal);
            System.Windows.Forms.VisualStyles.TextMetrics tm;
            using (Graphics g = this.CreateGraphics())
            {
                tm = visualStyleRenderer.GetTextMetrics(g);
            }
            return tm.AverageCharWidth;
        }

        /// <summary>
        /// Устанавливает стили для вывода колонок.
        /// </summary>
        public void SetColumnStyles(JalvodexTable table)
        {
            // Auto-sizing to the header first gives each column the width its header needs. That
            // width then becomes the column's minimum.
            grdLookup.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.ColumnHeader;
            foreach (DataGridViewColumn column in grdLookup.Columns)
            {
                // Every grid column's DataPropertyName must name a column of the table that is an
                // JALVODEXDataColumn, or the next lines fail.
                JALVODEXDataColumn jalvodexColumn = (JALVODEXDataColumn)table.Columns[column.DataPropertyName];
                column.ReadOnly = true;
                column.Visible = jalvodexColumn.Visible;
                column.HeaderText = jalvodexColumn.Caption;
                column.MinimumWidth = column.Width;
                // Example: a width of 30 characters with an average of 7 px gives 210 px, which
                // replaces a 90 px header width. A width of 100 gives 700 px, which the next check
                // cuts to 500.
                int w = jalvodexColumn.Width * averageCharWidth;
                if (w > column.Width)
                {
                    column.Width = w;
                }
                if (column.Width > maxColWidth)
                {
                    column.Width = maxColWidth;
                }
                if (jalvodexColumn.Alignment == JALVODEXDataColumnAlign.Right)
                {
                    column.DefaultCellStyle = rightAlignedStyle;
                }
                else
                {
                    column.DefaultCellStyle = leftAlignedStyle;
                }
            }
            // Auto-sizing is switched off so the widths just set stay fixed.
            grdLookup.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
        }

        private async void btnRefreshData_Click(object sender, EventArgs e)
        {
            // Clearing first means an empty, missing or rejected table leaves no old rows on
            // screen. OK then treats the dialog as cancelled.
            grdLookup.DataSource = null;

            // The form stays disabled while the await runs, so OK or a second refresh cannot act
            // on a half-loaded grid.
            Enabled = false;
            grdLookup.SuspendLayout();
            try
            {
                JalvodexTable table = await client.ExecuteWithStatus<JalvodexTable>(() =>
                    client.FillTable(param.Lookup));
                // A null table or one without columns leaves the grid empty without a message.
                if ((table != null) && (table.Columns.Count > 0))
                {
                    if (!table.ExistsVisibleColumn())
                    {
                        MessageBox.Show(Strings.TableWoColumns);
                        return;
                    }
                    if (table.Rows.Count == 0)
                    {
                        MessageBox.Show(Strings.TableWoRows);
                        return;
                    }
                    this.Text = table.TableName;
                    grdLookup.DataSource = table;
                    SetColumnStyles(table);
                }
            }
            finally
            {
                grdLookup.ResumeLayout();
                Enabled = true;
            }
        }

        private void LookupForm_Shown(object sender, EventArgs e)
        {
            // The form is painted first so the window is visible while the data loads.
            Refresh();
            // The handler is called directly with null arguments, which it never reads.
            btnRefreshData_Click(null, null);
        }

        /// <summary>
        /// Also wired to the grid's double-click and reached by Enter.
        /// </summary>
        private async void btnOk_Click(object sender, EventArgs e)
        {
            if (grdLookup.DataSource == null)
            {
                // Если пользователю некуда выбирать, счиать, что он не выбрал ничего
                this.DialogResult = DialogResult.Cancel;
                return;
            }

            DataRowView rowView = (DataRowView)grdLookup.CurrentRow.DataBoundItem;
            JalvodexTable table = (JalvodexTable)grdLookup.DataSource;
            DataRow row = rowView.Row;

            // The row key is a reference, from which the title is fetched and the numeric key is
            // extracted below.
            string href = table.GetKey(row).ToString();
            string title = await RestClient.GetTitleAsync(orgPk, href);
            // Cancel, Escape or another OK while the title loaded has already ended the dialog.
            if (this.DialogResult != DialogResult.None)
                return;

            param.LookupHref = new XsdHref(href);
            // Falls back to the row's code when the server returns no title.
            param.LookupTitle = title ?? table.GetCode(row).ToString();
            param.Value = JalvodexPkHRef.ExtractPk(href).ToString();
            // Setting DialogResult closes the modal form. This happens only after the awaited
            // title lookup, so the form stays open while the title is fetched.
            this.DialogResult = DialogResult.OK;
        }

        private void grdLookup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.btnCancel.PerformClick();
                // Marking the key handled keeps the grid from also processing it.
                e.Handled = true;
            }
            else if(e.KeyCode == Keys.Return)
            {
                this.btnOk.PerformClick();
                e.Handled = true;
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form without touching the parameter.
            this.DialogResult = DialogResult.Cancel;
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
        /// Builds the toolbar and grid. OK and Cancel sit at the right of the toolbar, and the grid
        /// is read-only with single full-row selection and no row headers. Double-click and key
        /// presses are sent to the same handlers as the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LookupForm));
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            toolLookup = new ToolStrip();
            btnRefreshData = new ToolStripButton();
            btnCancel = new ToolStripButton();
            btnOk = new ToolStripButton();
            grdLookup = new DataGridView();
            toolLookup.SuspendLayout();
            ((ISupportInitialize)grdLookup).BeginInit();
            SuspendLayout();
            // 
            // toolLookup
            // 
            toolLookup.ImageScalingSize = new Size(32, 32);
            toolLookup.Items.AddRange(new ToolStripItem[] { btnRefreshData, btnCancel, btnOk });
            resources.ApplyResources(toolLookup, "toolLookup");
            toolLookup.Name = "toolLookup";
            // 
            // btnRefreshData
            // 
            btnRefreshData.Image = global::RestExcelAddIn.Properties.Resources.RefreshData;
            resources.ApplyResources(btnRefreshData, "btnRefreshData");
            btnRefreshData.Name = "btnRefreshData";
            btnRefreshData.Click += btnRefreshData_Click;
            // 
            // btnCancel
            // 
            btnCancel.Alignment = ToolStripItemAlignment.Right;
            btnCancel.Image = global::RestExcelAddIn.Properties.Resources.CloseComparison;
            btnCancel.Margin = new Padding(0, 1, 4, 2);
            btnCancel.Name = "btnCancel";
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.Click += btnCancel_Click;
            // 
            // btnOk
            // 
            btnOk.Alignment = ToolStripItemAlignment.Right;
            btnOk.Image = global::RestExcelAddIn.Properties.Resources.AcceptInvitation;
            btnOk.Name = "btnOk";
            resources.ApplyResources(btnOk, "btnOk");
            btnOk.Click += btnOk_Click;
            // 
            // grdLookup
            // 
            grdLookup.AllowUserToAddRows = false;
            grdLookup.AllowUserToDeleteRows = false;
            grdLookup.AllowUserToResizeRows = false;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = SystemColors.GradientActiveCaption;
            headerCellStyle.Font = new Font("Segoe UI", 9F);
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.True;
            grdLookup.ColumnHeadersDefaultCellStyle = headerCellStyle;
            grdLookup.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(grdLookup, "grdLookup");
            grdLookup.MultiSelect = false;
            grdLookup.Name = "grdLookup";
            grdLookup.ReadOnly = true;
            grdLookup.RowHeadersVisible = false;
            grdLookup.RowTemplate.ReadOnly = true;
            grdLookup.RowTemplate.Resizable = DataGridViewTriState.False;
            grdLookup.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grdLookup.ShowEditingIcon = false;
            grdLookup.StandardTab = true;
            grdLookup.VirtualMode = true;
            grdLookup.DoubleClick += btnOk_Click;
            grdLookup.KeyDown += grdLookup_KeyDown;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            AutoValidate = AutoValidate.EnablePreventFocusChange;
            Controls.Add(grdLookup);
            Controls.Add(toolLookup);
            MinimizeBox = false;
            Name = "LookupForm";
            ShowIcon = false;
            Shown += LookupForm_Shown;
            toolLookup.ResumeLayout(false);
            toolLookup.PerformLayout();
            ((ISupportInitialize)grdLookup).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
