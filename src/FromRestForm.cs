/*
 * Lists reports grouped by organisation in a tree, shows the selected report's filter parameters,
 * and fills an Excel worksheet with that report's data. The link list is taken from the add-in
 * when the form is shown, or fetched from the server if it is empty. FillReportsTree builds the
 * organisation and report nodes and maps each report node back to its link. Selecting a report
 * node sets the shared link and filter fields from the WADL filters, and the grid button builds a
 * query from them. Expanding a report node moves its parameters into the tree and hides the right
 * pane, and collapsing it shows the pane again.
 */
using RestExcelAddIn.Helpers;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTParsers;
using RestExcelAddIn.RESTWadl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn
{
    public partial class FromRestForm : Form
    {

        #region Tree vars
        /// <summary>
        /// Only top-level node after ClearReportsTree; organisations hang under it, and
        /// BeforeSelect keeps it from being selected.
        /// </summary>
        private ReportNode rootNode;

        // Reports treeview, organisations are the first nodes (children of the root)
        private readonly Dictionary<int, ReportNode> orgs = new Dictionary<int, ReportNode>();

        // Reports treeview, reports are organisation's children
        private readonly Dictionary<ReportNode, JalvodexLink> reports = new Dictionary<ReportNode, JalvodexLink>();
        #endregion

        /// <summary>
        /// Percent width of the tree column while the parameter pane is visible; it sums with
        /// RightTabWidth to 100.
        /// </summary>
        private static int LeftTabWidth = 45;

        private static int RightTabWidth = 55;

        /// <summary>
        /// When checked, grid refresh adds limit=-1 to the query; its state is saved per link in
        /// isUnlimited.
        /// </summary>
        private CheckBox cbxUnlimited;
	    /// <summary>
	    /// When checked, grid refresh adds title=true to the query; its state is saved per link in
	    /// isTitle.
	    /// </summary>
	    private CheckBox cbxTitle;

        /// <summary>
        /// Link of the selected report node, or null when the selection is not a report with a
        /// valid view href; grid refresh does nothing while it is null.
        /// </summary>
        JalvodexLink link;

        /// <summary>
        /// Filter read from the WADL for the selected link; null when none was found, and then grid
        /// refresh skips the empty-value check.
        /// </summary>
        WadlFilter filter;

        /// <summary>
        /// True only while BeforeExpand collapses sibling nodes, so BeforeCollapse does not treat
        /// those collapses as the user closing a report.
        /// </summary>
        private bool isCollapse = false;

        /// <summary>
        /// Brushes and fonts for owner-drawn nodes; disposed together with the form.
        /// </summary>
        NodePalette palette;

        /// <summary>
        /// AfterSelect builds the parameter table only while this is true.
        /// </summary>
        private bool isRightPaneVisible = true;

        /// <summary>
        /// Null until the form is shown, so AddLink, FillReportsTree and the refresh button rely on
        /// Shown having run first.
        /// </summary>
        private List<JalvodexLink> links;

        public FromRestForm()
        {
            // Runs before InitializeComponent, whose ApplyResources calls read the current UI
            // culture.
            Config.SetCurrentUICulture();
            InitializeComponent();

            // Each image's index in the list follows the order of these calls, so reordering them
            // shifts any index that refers to them.
            imlREXSkati.Images.Add((Image)RestExcelAddIn.Properties.Resources.ResourceManager.GetObject("JALVODEXServer"));
            imlREXSkati.Images.Add((Image)RestExcelAddIn.Properties.Resources.ResourceManager.GetObject("MoveDataMenu"));
            imlREXSkati.Images.Add((Image)RestExcelAddIn.Properties.Resources.ResourceManager.GetObject("PermissionLevels"));
            imlREXSkati.Images.Add((Image)RestExcelAddIn.Properties.Resources.ResourceManager.GetObject("ItemsGroup"));
            imlREXSkati.Images.Add((Image)RestExcelAddIn.Properties.Resources.ResourceManager.GetObject("PageInsertBlank"));
            imlREXSkati.Images.Add((Image)RestExcelAddIn.Properties.Resources.ResourceManager.GetObject("EditItem"));
            imlREXSkati.Images.Add((Image)RestExcelAddIn.Properties.Resources.ResourceManager.GetObject("EditItemObligatory"));

            tvwReports.ImageList = imlREXSkati;

            // A ToolStrip holds only ToolStripItems, so both checkboxes sit stacked in one
            // transparent panel that a ToolStripControlHost adds to the strip.
            Panel pnlunlimited = new Panel { BackColor = Color.Transparent };
	        cbxUnlimited = new CheckBox { Parent = pnlunlimited, AutoSize = true, Top = 2, Left = 4, BackColor = Color.Transparent, Text = Strings.cbxUnlimitedText, Checked = true };
            cbxUnlimited.Click += this.cbxUnlimited_Click;
	        cbxTitle = new CheckBox { Parent = pnlunlimited, AutoSize = true, Top = cbxUnlimited.Height + 4, Left = 4, BackColor = Color.Transparent, Text = Strings.cbxTitleText, Checked = true };
            cbxTitle.Click += this.cbxTitle_Click;
            // Panel size fits the wider box plus 4 px, and both heights plus 6 px; for example,
            // two 17 px boxes give a height of 40.
            int w = Math.Max(cbxUnlimited.Width, cbxTitle.Width) + 4;
            int h = cbxUnlimited.Height + cbxTitle.Height + 6;
            pnlunlimited.Size = new Size(w, h);
            ToolStripControlHost host = new ToolStripControlHost(pnlunlimited);
	        this.toolParams.Items.Add(host);
            ToolTip ttip = new ToolTip
            {
                AutoPopDelay = 5000,
                InitialDelay = 1000,
                ReshowDelay = 500,
                ShowAlways = true
            };
            ttip.SetToolTip(cbxUnlimited, Strings.cbxUnlimitedToolTip);
            ttip.SetToolTip(cbxTitle, Strings.cbxTitleToolTip);
            // Built from the tree's font so owner-drawn text matches the default text size.
            palette = new NodePalette(this.tvwReports.Font);
        }

        /// <summary>
        /// Callback passed to GetReports, which appends each received link to the shared list.
        /// </summary>
        private void AddLink(JalvodexLink link)
        {
            links.Add(link);
        }


        // clearing the reports treeview
        private void ClearReportsTree()
        {
            orgs.Clear();
            reports.Clear();
            tvwReports.Nodes.Clear();
            rootNode = new ReportNode(ReportNodeType.Root, "");
            tvwReports.Nodes.Add(rootNode);

        }

        // filling the reports treeview
        private void FillReportsTree()
        {
            // Declared outside the loop because the default-organisation lookup after it reuses
            // the variable.
            ReportNode org = null;
            try
            {
                foreach (JalvodexLink link in links)
                {
                    // Organisations are keyed by orgPk, so links with the same key share one node,
                    // which takes the name of the first such link.
                    if (!orgs.TryGetValue(link.orgPk, out org))
                    {
                        org = new ReportNode(ReportNodeType.Org, link.orgName);
                        rootNode.Nodes.Add(org);
                        orgs.Add(link.orgPk, org);
                    }
                    ReportNode report = new ReportNode(ReportNodeType.Link, link.reportName);
                    org.Nodes.Add(report);

                    reports.Add(report, link);
                }

                // Selecting the default organisation fires AfterSelect, which finds no link for it
                // and resets link and both checkboxes.
                if (orgs.TryGetValue(RestConn.DefaultOrgPk, out org))
                {
                    org.Expand();
                    tvwReports.SelectedNode = org;
                }

                // Sorting runs after all nodes are added; any failure while building is only shown
                // in a message box, and the tree keeps whatever was added.
                tvwReports.Sort();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// Discards every cached result (links, WADL cache, parameter tabs, selection, filter)
        /// before fetching the report list again, and keeps the form disabled meanwhile.
        /// </summary>
        private async void btnRefreshReports_Click(object sender, EventArgs e)
        {
            await ThisAddIn.DoAsyncAction(async () =>
            {
                this.Enabled = false;
                try
                {
                    links.Clear();
                    RestWadl.ClearWadlCache(); 
                    tcParams.TabPages.Clear();
                    tcParams.TabPages.Add(new TabPage(Strings.ReportParameters));
                    link = null;
                    filter = null;
                    cbxUnlimited.Checked = true;
                    cbxTitle.Checked = true;

                    tvwReports.BeginUpdate();
                    try
                    {
                        ClearReportsTree();

                        RestClient conn = new RestClient(0);

                        // The tree is filled only when the fetch reports success; otherwise only
                        // the empty root remains.
                        if (await conn.ExecuteWithStatus(() => conn.GetReports(AddLink)))
                        {
                            FillReportsTree();
                        }
                    }
                    finally
                    {
                        tvwReports.EndUpdate();
                    }
                }
                finally 
                {
                    this.Enabled = true;
                }
            });
        }

        /// <summary>
        /// An empty or malformed address makes the Range lookup throw, so the text box is reset to
        /// A1 and that cell is used.
        /// </summary>
        private Excel.Range GetTopLeft(Excel.Worksheet wks)
        {
            try
            {
                return wks.Range[txtStartTable.Text];            
            }
            catch
            {
                txtStartTable.Text = "A1";
                return wks.Range[txtStartTable.Text];            
            }
        }

        /// <summary>
        /// No active sheet adds one, and an empty unprotected active sheet is reused. Otherwise the
        /// user chooses: Cancel aborts, OK adds a new sheet, Ignore replaces the active one, and
        /// any other result keeps the active sheet.
        /// </summary>
        private bool TryGetWorksheet(out Excel.Worksheet ws)
        {
            ws = Globals.ThisAddIn.ActiveSheet;
            if (ws == null)
            {
                ws = Globals.ThisAddIn.Application.Worksheets.Add();
            }
            else if (ws.IsEmpty() && !ws.ProtectContents)
            {
            }
            else
            {
                switch( new NewReportForm(ws.Name).ShowDialog())
                {
                    case DialogResult.Cancel:
                        return false;
                    case DialogResult.OK:
                        ws = Globals.ThisAddIn.Application.Worksheets.Add();
                        break;
                    case DialogResult.Ignore:
                        ws = ws.ReplaceWithNew();
                        break;
                    default:break;
                }
            }
            return true;
        }
        private async void btnRefreshGrid_Click(object sender, EventArgs e)
        {
            await ThisAddIn.DoAsyncAction(async () =>
            {
                if (link == null)
                    return;

                // Comparing with true makes a null filter pass; the callback shows each message
                // from the check before the refresh stops.
                if (filter?.ExistsEmptyValue(msg => {
                    MessageBox.Show(msg);
                }) == true)
                    return;

                this.Enabled = false;
                Globals.ThisAddIn.BeforeRefresh();
                try
                {
                    if (TryGetWorksheet(out var ws))
                    {
                        try
                        {
                            // The query always sends hierarchy=false and adds the limit and title
                            // flags only when their checkboxes are checked.
                            QueryWithParams query = new QueryWithParams(this.link.viewQuery, false);
                            query.Add(this.filter);
                            query.Add("hierarchy", "false");
                            if (this.cbxUnlimited.Checked)
                            {
                                query.Add("limit", "-1");
                            }
                            if (this.cbxTitle.Checked)
                            {
                                query.Add("title", "true");
                            }

                            Excel.Range topleft = GetTopLeft(ws);

                            RestClient client = new RestClient(this.link.orgPk);
                            // After a successful fill, selecting the top-left cell is best effort
                            // and only logged on failure, and the sheet is renamed after the
                            // report.
                            if (await client.ExecuteWithStatus(() => client.FillExcelSheet(query, topleft, this.link.reportPk, this.link.sk_nosauk)))
                            {
                                try
                                {
                                    topleft.Select();
                                }
                                catch (Exception ex)
                                {
                                    SimpleLogger.SimpleLog.Log(ex, true);
                                }
                                Focus();
                                topleft.Worksheet.Rename(this.link.sk_nosauk, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            SimpleLogger.SimpleLog.Log(ex, false);
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                finally
                {
                    // Runs on every path after BeforeRefresh, including cancel and failure, so the
                    // add-in state, form and cursor are always restored.
                    Globals.ThisAddIn.AfterRefresh();
                    Globals.ThisAddIn.Application_WorkbookActivate(Globals.ThisAddIn.ActiveWorkbook);
                    this.Enabled = true;

                    Globals.ThisAddIn.Application.Cursor = Excel.XlMousePointer.xlDefault;
                }
            });
        }

        /// <summary>
        /// The sender must be a Button whose Tag is the WadlFilterParam to look up, and the lookup
        /// uses the selected link's organisation.
        /// </summary>
        private void LookupButtonClick(object sender, EventArgs e)
        {
            using (var frm = new LookupForm(link.orgPk, (sender as Button).Tag as WadlFilterParam))
                frm.ShowDialog();
        }

        /// <summary>
        /// Resets the parameter tab and then loads the WADL filter matching the link's view id. The
        /// table is built only while the right pane is visible, but the node's property tree is
        /// built either way.
        /// </summary>
        private async void tvwReports_AfterSelect(object sender, TreeViewEventArgs e)
        {
            await ThisAddIn.DoAsyncAction(async () =>
            {
                if (e.Node is ReportNode rn)
                {
                    tcParams.TabPages.Clear();
                    tcParams.TabPages.Add(new TabPage(Strings.ReportParameters));
                    JalvodexLink selectedLink;
                    try
                    {
                        if (reports.TryGetValue(rn, out selectedLink) && !selectedLink.sk_reg_id_view.IsInvalidHRef())
                        {
                            link = selectedLink;
                            cbxUnlimited.Checked = link.isUnlimited;
                            cbxTitle.Checked = link.isTitle;
                        }
                        else
                        {
                            link = null;
                            cbxUnlimited.Checked = true;
                            cbxTitle.Checked = true;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        SimpleLogger.SimpleLog.Log(ex, true);
                        MessageBox.Show(ex.Message);
                    }
                    this.Enabled = false;
                    try
                    {
                        RestClient client = new RestClient(link.orgPk);

                        WadlFilters filters = await client.ExecuteWithStatus(() => client.GetFiltersFromWadl(link.wadlQuery));
                        if (filters != null && filters.TryGetValue(link.sk_reg_id_view.id, out filter))
                        {
                            try
                            {
                                if (isRightPaneVisible)
                                {
                                    tcParams.GeneratePropsTable(filter, LookupButtonClick);
                                    await client.GetTitlesAsync(filter);
                                }

                                rn.GeneratePropsTree(filter);
                            }
                            catch (Exception ex)
                            {
                                SimpleLogger.SimpleLog.Log(ex, true);
                                MessageBox.Show(ex.Message);
                            }
                        }
                        else
                        {
                            filter = null;
                        }
                    }
                    finally
                    {
                        this.Enabled = true;
                    }
                }
            });
        }
        /// <summary>
        /// The root is the only node without a parent, so it can never become the selection.
        /// </summary>
        private void tvwReports_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Parent == null)
                e.Cancel = true;
        }
        /// <summary>
        /// Refresh paints the form before a possibly slow load. Because the refresh handler is
        /// async void, A1 is set as soon as its first await yields.
        /// </summary>
        private void FromRestForm_Shown(object sender, EventArgs e)
        {
            this.Refresh();
            links = Globals.ThisAddIn.reportLinks;
            if (links.Count == 0)
            {
                this.btnRefreshReports_Click(null, null);
            }
            else
            {
                tvwReports.BeginUpdate();
                try
                {
                    ClearReportsTree();
                    FillReportsTree();
                }
                finally 
                {
                    tvwReports.EndUpdate();
                }
            }
            txtStartTable.Text = "A1";
        }
        /// <summary>
        /// KeyPreview is on, so Escape closes the form even while a child control has focus.
        /// </summary>
        private void FromRestForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }
        /// <summary>
        /// Saved on the link so AfterSelect restores this choice when the report is selected again.
        /// </summary>
        private void cbxUnlimited_Click(object sender, EventArgs e)
        {
            if (link != null)
                link.isUnlimited = this.cbxUnlimited.Checked;
        }

	    private void cbxTitle_Click(object sender, EventArgs e)
	    {
		    if (link != null)
			    link.isTitle = this.cbxTitle.Checked;
	    }


        #region RightPaneVisibility
        /// <summary>
        /// Visible uses the 45/55 percent split; hidden gives the tree 100 percent and the pane an
        /// absolute width of 0.
        /// </summary>
        private bool IsRightPaneVisible
        {
            get { return this.isRightPaneVisible; }
            set
            {
                if (value)
                {
                    this.lytMain.ColumnStyles[0].SizeType = SizeType.Percent;
                    this.lytMain.ColumnStyles[0].Width = LeftTabWidth;
                    this.lytMain.ColumnStyles[1].SizeType = SizeType.Percent;
                    this.lytMain.ColumnStyles[1].Width = RightTabWidth;
                }
                else
                {
                    this.lytMain.ColumnStyles[0].SizeType = SizeType.Percent;
                    this.lytMain.ColumnStyles[0].Width = 100;
                    this.lytMain.ColumnStyles[1].SizeType = SizeType.Absolute;
                    this.lytMain.ColumnStyles[1].Width = 0;
                }
                this.isRightPaneVisible = value;
            }
        }

        /// <summary>
        /// Expanding a report node shows its parameters in the tree instead of the pane. It hides
        /// the pane, selects the node and collapses the sibling nodes under the isCollapse guard.
        /// </summary>
        private void tvwReports_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (!(e.Node is ReportNode rn))
                return;
            if (rn.Type == ReportNodeType.Link)
            {
                IsRightPaneVisible = false;
                tvwReports.SelectedNode = rn;
                isCollapse = true;
                try
                {
                    foreach (TreeNode tn in rn.Parent.Nodes)
                    {
                        tn.Collapse();
                    }
                }
                finally
                {
                    isCollapse = false;
                }
                // rn itself is being expanded; expanding it again re-enters this handler (Mono)
                foreach (TreeNode child in rn.Nodes)
                    child.ExpandAll();
            }

        }
        /// <summary>
        /// Only a user collapse of a report node shows the pane again. An already selected node
        /// gets no AfterSelect, so its table is rebuilt here from the current filter; any other
        /// node is selected so AfterSelect loads it.
        /// </summary>
        private void tvwReports_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            if (!(e.Node is ReportNode rn))
                return;
            if (rn.Type == ReportNodeType.Link && !isCollapse)
            {
                IsRightPaneVisible = true;
                if (tvwReports.SelectedNode == rn)
                {
                    try
                    {
                        tcParams.GeneratePropsTable(filter, LookupButtonClick);
                    }
                    catch (Exception ex)
                    {
                        SimpleLogger.SimpleLog.Log(ex, true);
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                    tvwReports.SelectedNode = rn;
            }
        }

        /// <summary>
        /// Drawing is OwnerDrawText; nodes that are not ReportNode fall back to default drawing.
        /// </summary>
        private void tvwReports_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            ReportNode rn = e.Node as ReportNode;
            if (rn == null)
            {
                e.DrawDefault = true;
            }
            else
                rn.Draw(e, palette);

        }
    }
    #endregion RightPaneVisibility

}
