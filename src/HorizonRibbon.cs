/*
 * Adds a ribbon tab to Excel workbooks with buttons that import data from a REST source, refresh
 * tagged tables, toggle the task pane, open settings and show the about box. Refreshes scan the
 * active workbook's list objects, keep those that carry a tag, and fill each one through a
 * RestClient from the tag's settings, writing at the table's title cell. A full refresh starts all
 * tables at once under one cancellation source and one status window, while the dynamic menu
 * refreshes a single chosen table. Every handler runs through ThisAddIn.DoAction or DoAsyncAction.
 * Refreshes first leave cell edit mode and hide panes, then bracket the work with BeforeRefresh
 * and AfterRefresh.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using RestExcelAddIn.Helpers;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTWadl;
using RestExcelAddIn.RESTXsd;
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RestExcelAddIn;

public partial class HorizonRibbon : RibbonBase
{
    private IContainer components;
    internal RibbonTab tab1;
    internal RibbonGroup grpGetData;
    internal RibbonGroup grpHelp;
    internal RibbonButton btnFromREST, btnRefresh, btnPanel, btnProperties, btnHelp;
    internal RibbonMenu mnuRefresh;

    /// <summary>
    /// Win32 call that brings the window with the given handle to the foreground; exitEditMode
    /// passes it Excel's main window handle.
    /// </summary>
    [DllImport("User32.dll")]
    public static extern int SetForegroundWindow(int hWnd);

    /// <summary>
    /// Leaves cell edit mode so that later object-model calls can run; it does nothing when Excel
    /// already accepts them.
    /// </summary>
    private void exitEditMode()
    {
        if (!isExcelInteractive())
        {
            // The active cell is read before the keystroke so that the same cell can be selected
            // again once editing is cancelled.
            Range activeCell = Globals.ThisAddIn.Application.ActiveCell;
            SetForegroundWindow(Globals.ThisAddIn.Application.Hwnd);
            Window activeWindow = Globals.ThisAddIn.Application.ActiveWindow;
            if (activeWindow != null)
                activeWindow.Activate();
            // Pending keystrokes are flushed first, then ESC is sent to the now focused Excel
            // window to cancel the edit in progress.
            SendKeys.Flush();
            SendKeys.SendWait("{ESC}");
            activeCell?.Select();
        }
    }

    /// <summary>
    /// Writing the property back to its own value changes nothing, but the write fails while Excel
    /// refuses object-model calls, such as during cell editing. Any exception is read as not
    /// interactive.
    /// </summary>
    private bool isExcelInteractive()
    {
        try
        {
            Globals.ThisAddIn.Application.Interactive = Globals.ThisAddIn.Application.Interactive;
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void MyRibbon_Load(object sender, RibbonUIEventArgs e)
    {
    }

    private void btnFromREST_Click(object sender, RibbonControlEventArgs e) => 
            ThisAddIn.DoAction(() =>
            {
                exitEditMode();
                Globals.ThisAddIn.HideAllPanes();
                new FromRestForm().ShowDialog();
            }, false);

    private void btnProperties_Click(object sender, RibbonControlEventArgs e) 
        => ThisAddIn.DoAction(() =>
        {
            Globals.ThisAddIn.HideAllPanes();
            new SettingsForm().ShowDialog();
        }, false);

    /// <summary>
    /// Writes the tag of each tagged table in the active workbook to a JSON file named after its
    /// sheet in the data folder. A table whose tag is present but cannot be read is logged and
    /// reported in a message box instead.
    /// </summary>
    private void SaveListObjectTag() => Globals.ThisAddIn.ActiveWorkbook?.ProcessListObjects((vstoList, sheet) =>
    {
        // Creates the data folder if needed, so the Save below has a target directory.
        System.IO.Directory.CreateDirectory(Config.DataDir);
        if (vstoList.InnerObject.HasRestExcelTag())
        {
            RestExcelTag restExcelTagOrNull = vstoList.GetRestExcelTag();
            if (restExcelTagOrNull == null)
            {
                string text = string.Format(CultureInfo.CurrentCulture, Strings.NotExistRestExcelTag, vstoList.GetDisplayName());
                SimpleLog.Log(text, SimpleLog.Severity.Info, true, 0, new double?());
                MessageBox.Show(text);
            }
            else
                restExcelTagOrNull.Save(Config.DataDir + "\\" + sheet.Name + ".json");
        }
        // The callback returns true for every table, whether it was saved, reported or skipped.
        return true;
    });

    /// <summary>
    /// Empties the XSD, WADL and title caches so that the next use fetches them again; it is
    /// reached only by Ctrl+clicking the help button.
    /// </summary>
    private void ClearAllCaches()
    {
        RestXsd.ClearXsdCache();
        RestWadl.ClearWadlCache();
        RestClient.ClearTitlesCache();
    }

    private void btnHelp_Click(object sender, RibbonControlEventArgs e) => 
        ThisAddIn.DoAction(() =>
        {
            Globals.ThisAddIn.HideAllPanes();
            // ModifierKeys must equal one key exactly. Shift+click saves tags and Ctrl+click
            // clears caches, but Shift+Ctrl gives Keys.Shift | Keys.Control, matches neither case
            // and opens the about box.
            switch (System.Windows.Forms.Control.ModifierKeys)
            {
                case Keys.Shift:
                    SaveListObjectTag();
                    break;
                case Keys.Control:
                    ClearAllCaches();
                    break;
                default:
                    new AboutForm().ShowDialog();
                    break;
            }
        }, false);
    
    /// <summary>
    /// Installs a Windows Forms synchronization context when the thread has none, so code after an
    /// await resumes on the UI thread that owns the ribbon and forms.
    /// </summary>
    public static void CheckSyncContext()
    {
        if (SynchronizationContext.Current == null)
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    }

    /// <summary>
    /// Refreshes every tagged table in the active workbook. It returns -1 when authorization fails,
    /// 0 when there is no workbook or no refreshable table, and otherwise the number of tables
    /// started, not the number that succeeded.
    /// </summary>
    public async Task<int> RefreshAll()
    {
            exitEditMode();
            Globals.ThisAddIn.HideAllPanes();
            // The button stays disabled until the finally block, which blocks a second full
            // refresh while one is running.
            btnRefresh.Enabled = false;
            Globals.ThisAddIn.BeforeRefresh();
            int tableCount;
            try
            {
                CheckSyncContext();
                if (!await RestClient.DoAuthorize(0, null))
                {
                    tableCount = -1;
                }
                else
                {
                    Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.ActiveWorkbook;
                    if (workbook == null)
                    {
                        tableCount = 0;
                    }
                    else
                    {
                        // The sheet that is active now is remembered so it can be activated again
                        // after the refresh.
                        object activeSheet = workbook.ActiveSheet;
                        LogWatch totalWatch = new LogWatch();
                        ConnStatusWin csw = new ConnStatusWin();
                        int count = 0;
                        CancellationTokenSource cts = new CancellationTokenSource();
                        // Refresh work is only collected here as delegates, so no request starts
                        // until the scan has finished and any missing-tag message has been shown.
                        List<Func<Task>> factory = new List<Func<Task>>();
                        string tagMissing = "";
                        workbook.ProcessListObjects((vstoList, sheet) =>
                        {
                            string displayName = vstoList.GetDisplayName();
                            if (vstoList.InnerObject.HasRestExcelTag())
                            {
                                RestExcelTag tag = vstoList.GetRestExcelTagOrNull();
                                if (tag == null)
                                {
                                    string str = string.Format(CultureInfo.CurrentCulture, Strings.NotExistRestExcelTag, displayName);
                                    // Names of tables whose tag cannot be read are joined with
                                    // commas; for missing tables "A" then "B" the text becomes "A,
                                    // B", reported in one message box after the scan.
                                    tagMissing = tagMissing + (string.IsNullOrEmpty(tagMissing) ? "" : ", ") + displayName;
                                    SimpleLog.Log(str, SimpleLog.Severity.Info, true, 0, new double?());
                                }
                                else
                                {
                                    // The title's top-left cell is read during the scan and
                                    // captured by the delegate as the place where the data is
                                    // written.
                                    Microsoft.Office.Interop.Excel.Range topleft = vstoList.GetTitleTopLeft();
                                    LogWatch watch = new LogWatch();
                                    // One client per table, all sharing the status window's
                                    // progress handler and the cancellation source. The first
                                    // lambda increments count and logs success, and the second
                                    // logs failure.
                                    RestClient client = new RestClient(tag.orgPk, () =>
                                    {
                                        count++;
                                        watch.Log("Refresh table \"" + displayName + "\"");
                                    }, () =>
                                    {
                                        watch.Log("Fail refresh table \"" + displayName + "\"");
                                    }, new ProgressEvent(csw.DoProgressEvent), cts);
                                    factory.Add(() => client.FillExcelSheet(tag, topleft));
                                }
                            }
                            return true;
                        });
                        if (!string.IsNullOrEmpty(tagMissing))
                        {
                            string str = string.Format(CultureInfo.CurrentCulture, Strings.NotExistRestExcelTag, tagMissing);
                            MessageBox.Show(str);
                        }
                        if (factory.Count == 0)
                        {
                            tableCount = 0;
                        }
                        else
                        {
                            // ConvertAll invokes every factory at once, so all tables refresh at
                            // the same time.
                            async Task<bool> refreshTables()
                            {
                                List<Task> tasks = factory.ConvertAll<Task>(f => f());
                                // The first refresh to fail, whichever finishes first, cancels the others.
                                tasks.ForEach(t => t.ContinueWith(_ => cts.Cancel(), TaskContinuationOptions.OnlyOnFaulted));
                                // WhenAll waits for all tasks and rethrows if any faulted, so the
                                // true below is returned only when none failed.
                                await Task.WhenAll(tasks);
                                return true;
                            }

                            await csw.ExecuteWithStatus<bool>(refreshTables);
                            totalWatch.Log(string.Format("Total refresh {0} tables", count));
                            if (activeSheet != null)
                                ((dynamic)activeSheet).Activate();
                            // The result is the number of tables queued, even if some failed.
                            tableCount = factory.Count;
                        }
                    }
                }
            }
            finally
            {
                Globals.ThisAddIn.AfterRefresh();
                btnRefresh.Enabled = true;
            }
            return tableCount;
    }

    /// <summary>
    /// Shows the nothing-to-refresh message only for 0. A failed authorization (-1) shows nothing
    /// here.
    /// </summary>
    private async void btnRefresh_Click(object sender, RibbonControlEventArgs e)
    {
        CheckSyncContext();
        await ThisAddIn.DoAsyncAction(async () =>
        {
            if (await RefreshAll() == 0)
                MessageBox.Show(Strings.NothingToRefreshInDocument);
        }, false);
    }

    /// <summary>
    /// Refreshes one tagged table and optionally selects it. It returns false for a null or
    /// untagged table, an unreadable tag or a failed fill, and true after a successful fill.
    /// </summary>
    public async Task<bool> RefreshList(Microsoft.Office.Tools.Excel.ListObject vstoList, bool selectTable = false)
    {
        exitEditMode();
        Globals.ThisAddIn.HideAllPanes();
        mnuRefresh.Enabled = false;
        Globals.ThisAddIn.BeforeRefresh();
        bool refreshed;
        try
        {
            CheckSyncContext();
            if (vstoList == null || !vstoList.InnerObject.HasRestExcelTag())
                refreshed = false;
            else
            {
                string displayName = vstoList.GetDisplayName();
                RestExcelTag tag = vstoList.GetRestExcelTag();
                if (tag == null)
                {
                    string text = string.Format(CultureInfo.CurrentCulture, Strings.NotExistRestExcelTag, displayName);
                    SimpleLog.Log(text, SimpleLog.Severity.Info, true, 0, new double?());
                    MessageBox.Show(text);
                    refreshed = false;
                }
                else
                {
                    Microsoft.Office.Interop.Excel.Range topleft = vstoList.GetTitleTopLeft();
                    LogWatch watch = new LogWatch();
                    RestClient client = new RestClient(tag.orgPk);
                    // Here the fill runs through the client's own status wrapper, with no shared
                    // cancellation source or progress window, and its boolean result decides
                    // success.
                    if (await client.ExecuteWithStatus<bool>(() => client.FillExcelSheet(tag, topleft)))
                    {
                        if (selectTable)
                        {
                            // The table's worksheet must be selected before its title cell can be
                            // selected.
                            vstoList.Range.Worksheet.Select(Type.Missing);
                            topleft.Select();
                        }
                        watch.Log("Refresh table \"" + displayName + "\"");
                        refreshed = true;
                    }
                    else
                    {
                        watch.Log("Fail refresh table \"" + displayName + "\"");
                        refreshed = false;
                    }
                }
            }
        }
        finally
        {
            Globals.ThisAddIn.AfterRefresh();
            mnuRefresh.Enabled = true;
        }
        return refreshed;
    }

    /// <summary>
    /// Each menu button's Tag holds the list object stored in mnuRefresh_ItemsLoading. The table is
    /// refreshed and then selected.
    /// </summary>
    private async void mnuRefresh_ItemClick(object sender, RibbonControlEventArgs e)
    {
        if (sender is RibbonButton ribbonButton)
        {
            CheckSyncContext();
            Microsoft.Office.Tools.Excel.ListObject vstoList = (Microsoft.Office.Tools.Excel.ListObject)ribbonButton.Tag;
            await ThisAddIn.DoAsyncAction(async () => 
                await RefreshList(vstoList, true), false);
        }
    }

    /// <summary>
    /// Rebuilds the dynamic refresh menu each time it opens. A disabled placeholder goes in first,
    /// so the menu is not empty when there is no workbook or no tagged table.
    /// </summary>
    private void mnuRefresh_ItemsLoading(object sender, RibbonControlEventArgs e) =>
            ThisAddIn.DoAction(() =>
            {
                mnuRefresh.Items.Clear();
                RibbonButton nothingButton = Factory.CreateRibbonButton();
                nothingButton.Label = Strings.NothingToRefresh;
                nothingButton.Enabled = false;
                mnuRefresh.Items.Add(nothingButton);
                List<Microsoft.Office.Tools.Excel.ListObject> items = new List<Microsoft.Office.Tools.Excel.ListObject>();
                Microsoft.Office.Interop.Excel.Workbook activeWorkbook = Globals.ThisAddIn.ActiveWorkbook;
                if (activeWorkbook == null)
                    return;
                activeWorkbook.ProcessListObjects((vstoList, sheet) =>
                {
                    // Only tables whose tag can be read are listed. Tables with an unreadable tag
                    // are left out of the menu.
                    if (vstoList.GetRestExcelTagOrNull() != null)
                        items.Add(vstoList);
                    return true;
                });
                if (items.Count == 0)
                    return;
                // The placeholder is removed only once at least one table was found; buttons are
                // then added sorted by table name.
                mnuRefresh.Items.Clear();
                foreach (Microsoft.Office.Tools.Excel.ListObject vstoList in items.OrderBy(i => i.Name))
                {
                    RibbonButton tableButton = Factory.CreateRibbonButton();
                    tableButton.Label = vstoList.GetDisplayName();
                    tableButton.Tag = vstoList;
                    tableButton.Image = Properties.Resources.Object;
                    tableButton.Click += new RibbonControlEventHandler(mnuRefresh_ItemClick);
                    mnuRefresh.Items.Add(tableButton);
                }
            }, false);

    /// <summary>
    /// Toggles the task pane. The button is disabled during the toggle and re-enabled in finally,
    /// even if the toggle throws.
    /// </summary>
    private void btnPanel_Click(object sender, RibbonControlEventArgs e) 
            => ThisAddIn.DoAction(() =>
            {
                exitEditMode();
                btnPanel.Enabled = false;
                try
                {
                    if (Globals.ThisAddIn.IsVisiblePane())
                        Globals.ThisAddIn.HideAllPanes();
                    else
                        Globals.ThisAddIn.ShowPane();
                }
                finally
                {
                    btnPanel.Enabled = true;
                }
            }, false);

    public HorizonRibbon()
      : base(Globals.Factory.GetRibbonFactory())
    {
        System.Windows.Forms.Application.EnableVisualStyles();
        // The UI culture is set before InitializeComponent because ApplyResources there loads
        // labels for the current UI culture.
        Config.SetCurrentUICulture();
        InitializeComponent();
        // Places the tab after the built-in Office control with id GroupChanges.
        tab1.Position = Factory.RibbonPosition.AfterOfficeId("GroupChanges");
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-style setup. Dynamic on mnuRefresh makes its items load when opened, which raises
    /// mnuRefresh_ItemsLoading, and RibbonType limits the ribbon to Excel workbooks.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(HorizonRibbon));
        tab1 = Factory.CreateRibbonTab();
        grpGetData = Factory.CreateRibbonGroup();
        btnFromREST = Factory.CreateRibbonButton();
        btnRefresh = Factory.CreateRibbonButton();
        mnuRefresh = Factory.CreateRibbonMenu();
        btnPanel = Factory.CreateRibbonButton();
        btnProperties = Factory.CreateRibbonButton();
        grpHelp = Factory.CreateRibbonGroup();
        btnHelp = Factory.CreateRibbonButton();
        tab1.SuspendLayout();
        grpGetData.SuspendLayout();
        grpHelp.SuspendLayout();
        SuspendLayout();
        // 
        // tab1
        // 
        tab1.Groups.Add(grpGetData);
        tab1.Groups.Add(grpHelp);
        resources.ApplyResources(tab1, "tab1");
        tab1.Name = "tab1";
        // 
        // grpGetData
        // 
        grpGetData.Items.Add(btnFromREST);
        grpGetData.Items.Add(btnRefresh);
        grpGetData.Items.Add(mnuRefresh);
        grpGetData.Items.Add(btnPanel);
        grpGetData.Items.Add(btnProperties);
        resources.ApplyResources(grpGetData, "grpGetData");
        grpGetData.Name = "grpGetData";
        // 
        // btnFromREST
        // 
        btnFromREST.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
        resources.ApplyResources(btnFromREST, "btnFromREST");
        btnFromREST.Image = Properties.Resources.JALVODEX20_Icon;
        btnFromREST.Name = "btnFromREST";
        btnFromREST.ShowImage = true;
        btnFromREST.Click += new RibbonControlEventHandler(btnFromREST_Click);
        // 
        // btnRefresh
        // 
        btnRefresh.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
        resources.ApplyResources(btnRefresh, "btnRefresh");
        btnRefresh.Name = "btnRefresh";
        btnRefresh.OfficeImageId = "RefreshAll";
        btnRefresh.ShowImage = true;
        btnRefresh.Click += new RibbonControlEventHandler(btnRefresh_Click);
        // 
        // mnuRefresh
        // 
        mnuRefresh.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
        resources.ApplyResources(mnuRefresh, "mnuRefresh");
        mnuRefresh.Dynamic = true;
        mnuRefresh.Name = "mnuRefresh";
        mnuRefresh.OfficeImageId = "Refresh";
        mnuRefresh.ShowImage = true;
        mnuRefresh.ItemsLoading += new RibbonControlEventHandler(mnuRefresh_ItemsLoading);
        // 
        // btnPanel
        // 
        btnPanel.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
        resources.ApplyResources(btnPanel, "btnPanel");
        btnPanel.Name = "btnPanel";
        btnPanel.OfficeImageId = "GroupTaskProperties";
        btnPanel.ShowImage = true;
        btnPanel.Click += new RibbonControlEventHandler(btnPanel_Click);
        // 
        // btnProperties
        // 
        btnProperties.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
        resources.ApplyResources(btnProperties, "btnProperties");
        btnProperties.Name = "btnProperties";
        btnProperties.OfficeImageId = "ServerProperties";
        btnProperties.ShowImage = true;
        btnProperties.Click += new RibbonControlEventHandler(btnProperties_Click);
        // 
        // grpHelp
        // 
        grpHelp.Items.Add(btnHelp);
        resources.ApplyResources(grpHelp, "grpHelp");
        grpHelp.Name = "grpHelp";
        // 
        // btnHelp
        // 
        btnHelp.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
        resources.ApplyResources(btnHelp, "btnHelp");
        btnHelp.Name = "btnHelp";
        btnHelp.OfficeImageId = "Info";
        btnHelp.ShowImage = true;
        btnHelp.Click += new RibbonControlEventHandler(btnHelp_Click);
        // 
        // HorizonRibbon
        // 
        Name = "HorizonRibbon";
        RibbonType = "Microsoft.Excel.Workbook";
        Tabs.Add(tab1);
        resources.ApplyResources(this, "$this");
        Load += new RibbonUIEventHandler(MyRibbon_Load);
        tab1.ResumeLayout(false);
        tab1.PerformLayout();
        grpGetData.ResumeLayout(false);
        grpGetData.PerformLayout();
        grpHelp.ResumeLayout(false);
        grpHelp.PerformLayout();
        ResumeLayout(false);

    }
}
