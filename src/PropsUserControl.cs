/*
 * Shows the report filter parameters of the active worksheet as tabs in an Excel task pane and
 * writes edits back to that report's query. ShowPane reads the report tag from the sheet's list
 * object, creates a RestClient for its organisation and runs GeneratePropsTable through
 * ExecuteWithStatus. GeneratePropsTable loads the filters from the report's WADL, clones the
 * matching one, builds the tabs from the clone, fills the clone with the query's current values
 * and then hooks its change handler to update the query. The tag and the clone are shared with the
 * lookup handler and are reset by ClearPane once the pane becomes hidden.
 */
using Microsoft.Office.Interop.Excel;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTWadl;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using RestExcelAddIn.Helpers;

namespace RestExcelAddIn
{
    public partial class PropsUserControl : UserControl
    {
        /// <summary>
        /// Set by GeneratePropsTable and read by LookupButtonClick for its organisation key, so
        /// lookups depend on a table having been generated first.
        /// </summary>
        RestExcelTag tag = null;
        /// <summary>
        /// The filter instance the tabs edit; its OnFilterChanged handler pushes every edit into
        /// the report query.
        /// </summary>
        WadlFilter filterclone = null;

        public PropsUserControl()
        {
            RestExcelAddIn.Config.SetCurrentUICulture();
            InitializeComponent();
        }

        void LookupButtonClick(object sender, EventArgs e)
        {
            // Each lookup button carries its parameter description in Tag; GeneratePropsTable
            // hands this handler to the tab builder.
            var Paramdesc = ((System.Windows.Forms.Button)sender).Tag as WadlFilterParam;
            using (var frm = new LookupForm(tag.orgPk, Paramdesc))
                frm.ShowDialog();
        }

        // Empty parameter list

        public void ClearPane()
        {
            tcParams.TabPages.Clear();
            filterclone = null;
            if (tag != null)
            {
                tag = null;
            }
        }

        // Hide pane

        public void HidePane()
        {
            if (PropsPane != null)
                PropsPane.Visible = false;
        }

        // Show pane

        public async void ShowPane(object sheet)
        {
            try
            {
                var ws = sheet as Worksheet;
                // Anything that is not a worksheet, or a worksheet without a report tag, yields
                // null and takes the else branch.
                var currtag = ws?.ListObjectTag();
                if (currtag != null)
                {
                    var client = new RestClient(currtag.orgPk);
                    // The bool returned by GeneratePropsTable is not checked here; failures have
                    // already been logged and shown inside it.
                    await client.ExecuteWithStatus(() => GeneratePropsTable(currtag, client));
                }
                else
                {
                    if (PropsPane.Visible) HidePane();

                    MessageBox.Show(Strings.ActivePageDoesntContainReport);
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.SimpleLog.Log(ex);
                MessageBox.Show(ex.Message);
            }
        }

        // Display params for current report

        public async Task<bool> GeneratePropsTable(RestExcelTag tag, RestClient client)
        {
            try
            {
                this.tag = tag;
                int pk = tag.orgPk;
                var query = tag.reportQueryList;

                tcParams.Visible = false;
                PropsPane.Visible = true;
                // The control is disabled while the requests run, and the finally block below
                // enables it again on every path, including early returns and exceptions.
                Enabled = false;

                try
                {
                    // Try to get response

                    var filters = await client.GetFiltersFromWadl(query.GetWadlPath());

                    // Not found

                    if (filters == null)
                    {
                        // No filters from the WADL counts as success, and no tabs are built.
                        return true;
                    }

                    // Found!

                    if (!filters.TryGetValue(tag.reportPk.ToString(), out var filter))
                    {
                        var msg = "Filter with pk=" + tag.reportPk + " not found";
                        SimpleLogger.SimpleLog.Log(msg);
                        MessageBox.Show(msg);
                        HidePane();
                        return true;
                    }

                    // Tabs are built on the clone before titles are fetched and the query's values
                    // are exported into it.
                    filterclone = filter.Clone();
                    tcParams.GeneratePropsTable(filterclone, LookupButtonClick);
                    await client.GetTitlesAsync(query);
                    query.ExportToFilter(pk, filterclone);

                    // Attached only after the clone holds the query's values; UpdateFilter reports
                    // its messages through a message box.
                    filterclone.OnFilterChanged = () => query.UpdateFilter(filterclone,
                        msg => MessageBox.Show(msg)
                    );
                    return true;
                }
                finally
                {
                    Enabled = true;
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.SimpleLog.Log(ex);
                MessageBox.Show(ex.Message);
                // False is returned only when an exception escaped the steps above.
                return false;
            }
        }

        public void PaneVisibleChanged(object sender, EventArgs e)
        {
            // Hiding the pane, including through HidePane, drops the tabs, the tag and the clone,
            // so the next ShowPane starts clean.
            if (!PropsPane.Visible)
                ClearPane();
        }

        // Is pane currently visible

        public bool IsVisible()
        {
            return PropsPane.Visible;
        }
    }
}
