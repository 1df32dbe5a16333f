/*
 * The add-in object the host creates and starts. Startup joins the parts that nothing else
 * creates: the parameters task pane (a PropsUserControl), the workbook-activate handler and the
 * ribbon collection; the COM automation object (AddInUtilities) is handed out on the host's request.
 */
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using RestExcelAddIn.RESTParsers;
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn
{
    public partial class ThisAddIn : AddInBase
    {
        internal Excel.Application Application;

        /// <summary>
        /// Report links read by the From REST dialog, kept between its openings.
        /// </summary>
        internal List<JalvodexLink> reportLinks = new List<JalvodexLink>();

        private PropsUserControl propsControl;
        private AddInUtilities utilities;
        private Excel.XlMousePointer cursor = Excel.XlMousePointer.xlDefault;

        public ThisAddIn(ApplicationFactory factory, Excel.Application application)
        {
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
            Application = application;
            Startup += ThisAddIn_Startup;
        }

        /// <summary>
        /// The ribbons the host shows.
        /// </summary>
        public RibbonBase[] CreateRibbonObjects() => new RibbonBase[] { Globals.Ribbons.HorizonRibbon };

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            propsControl = new PropsUserControl();
            propsControl.PropsPane = CustomTaskPanes.Add(propsControl, Strings.ReportParameters);
            propsControl.PropsPane.VisibleChanged += propsControl.PaneVisibleChanged;
            Application.WorkbookActivate += Application_WorkbookActivate;
            Application.SheetActivate += sheet => Application_WorkbookActivate(ActiveWorkbook);
        }

        protected override object RequestComAddInAutomationService() => utilities ??= new AddInUtilities();

        internal Excel.Workbook ActiveWorkbook => Application.ActiveWorkbook;

        internal Excel.Worksheet ActiveSheet => Application.ActiveSheet as Excel.Worksheet;

        /// <summary>
        /// Keeps a visible parameters pane on the report of the active sheet.
        /// </summary>
        internal void Application_WorkbookActivate(Excel.Workbook wb)
        {
            if (IsVisiblePane())
                ShowPane();
        }

        internal void HideAllPanes() => propsControl.HidePane();

        internal void ShowPane() => propsControl.ShowPane(Application.ActiveSheet);

        internal bool IsVisiblePane() => propsControl.IsVisible();

        internal void BeforeRefresh()
        {
            cursor = Application.Cursor;
            Application.Cursor = Excel.XlMousePointer.xlWait;
        }

        internal void AfterRefresh() => Application.Cursor = cursor;

        /// <summary>
        /// Runs a ribbon or dialog action; an exception is logged and its message shown.
        /// </summary>
        internal static void DoAction(Action action, bool useBackgroundTask)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                SimpleLog.Log(ex, useBackgroundTask);
                MessageBox.Show(ex.Message);
            }
        }

        internal static async Task DoAsyncAction(Func<Task> action, bool useBackgroundTask = default)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                SimpleLog.Log(ex, useBackgroundTask);
                MessageBox.Show(ex.Message);
            }
        }
    }
}
