// Stand-in for Excel as the host of the add-in: makes the in-memory Excel application with one
// workbook, loads the add-in the way the host would (startup, ribbons, task pane, COM automation
// object) and shows the host window.
using System;
using System.Windows.Forms;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using RestExcelAddIn;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public static class Program
    {
        /// <summary>The ProgId under which macros find the add-in in Application.COMAddIns.</summary>
        public const string AddInProgId = "RestExcelAddIn";

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            var app = new Excel.Application();
            app.Workbooks.Add();
            ThisAddIn addIn = LoadAddIn(app, out RibbonBase[] ribbons);
            using (var window = new HostWindow(app, addIn, ribbons))
            {
                app.Hwnd = window.Handle.ToInt32();
                Application.Run(window);
            }
            addIn.PerformShutdown();
        }

        /// <summary>Starts the add-in for app: its startup, its ribbons' Load and its automation object.</summary>
        public static ThisAddIn LoadAddIn(Excel.Application app, out RibbonBase[] ribbons)
        {
            var addIn = new ThisAddIn(new ApplicationFactory(), app);
            ribbons = addIn.CreateRibbonObjects();
            addIn.PerformStartup();
            foreach (RibbonBase ribbon in ribbons)
                ribbon.PerformLoad();
            app.COMAddIns.Add(AddInProgId, addIn.GetAutomationObject());
            return addIn;
        }
    }
}
