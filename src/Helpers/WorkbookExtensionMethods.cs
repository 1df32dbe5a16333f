/*
 * Workbook extensions that visit every table (ListObject) on each worksheet in sheet order,
 * passing the VSTO wrappers of the table and its sheet to a ListObjectEvent callback. The sheet
 * wrapper is created lazily, only for sheets that have tables. A callback that returns false ends
 * the whole walk at once. ActiveListObjectTag reads the tag for the active sheet, and returns null
 * when the active sheet is not a worksheet.
 */
using System;
using RestExcelAddIn.RESTConn;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Excel;
using RestExcelAddIn.Helpers;
using SimpleLogger;

namespace RestExcelAddIn.Helpers
{
    /// <summary>Called for each table of a workbook; returning false stops the walk.</summary>
    public delegate bool ListObjectEvent(Microsoft.Office.Tools.Excel.ListObject vstoList, Microsoft.Office.Tools.Excel.Worksheet sheet);

    internal static class WorkbookExtensionMethods
    {
        /// <summary>
        /// Nothing is visited on sheets without tables, and no VSTO sheet object is created for
        /// them.
        /// </summary>
        public static void ProcessListObjects(this Excel.Workbook wb, ListObjectEvent loe)
        {
            foreach (Excel.Worksheet sheet in wb.Worksheets)
            {
                Microsoft.Office.Tools.Excel.Worksheet sheetVsto = null;

                foreach (Excel.ListObject ob in sheet.ListObjects)
                {   // first list
                    if (sheetVsto == null)
                    {
                        try
                        {
                            sheetVsto = sheet.GetVstoObject();
                        }
                        catch (Exception ex)
                        {
                            SimpleLog.Log(ex);
                            // If the sheet wrapper cannot be created, the error is logged and the
                            // remaining tables of that sheet are skipped. The walk then continues
                            // with the next sheet.
                            break;
                        }
                    }
                    var vob = Globals.Factory.GetVstoObject(ob);
                    // A false return exits both loops, so no later sheet or table is visited.
                    if (!loe(vob, sheetVsto))
                        return;
                }
            }
        }

        public static RestExcelTag ActiveListObjectTag(this Excel.Workbook wb)
        {
            // Returns null for chart sheets and other non-worksheet sheets.
            var ws = wb.ActiveSheet as Excel.Worksheet;
            if (ws == null)
                return null;
            return ws.ListObjectTag();
        }
    }
}
