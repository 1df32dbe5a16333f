/*
 * Lets macros, through COM, read or change a report parameter on a worksheet table and start table
 * refreshes. Each call resolves the sheet from either a Worksheet object or a sheet name, then
 * works only on the first table on that sheet that carries the add-in's tag. Refreshes are started
 * through the ribbon, and the returned tasks are kept in one shared list. A macro can poll
 * IsCompleted to learn when every refresh it started has finished.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Excel = Microsoft.Office.Interop.Excel;
using NativeExcel = Microsoft.Office.Tools.Excel;
using RestExcelAddIn.Helpers;
using RestExcelAddIn.RESTConn;

namespace RestExcelAddIn
{
    /// <summary>
    /// Utilities exposed to COM
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class AddInUtilities : StandardOleMarshalObject, IAddInUtilities
    {
        /// <summary>
        /// Pending refresh tasks shared by RefreshAll, RefreshList and IsCompleted; finished tasks
        /// are pruned before each new one is added and before counting.
        /// </summary>
        private readonly List<Task> runningTasks = new List<Task>();

        /// <summary>
        /// Takes a Worksheet COM object or a sheet name; a name is looked up only in the active
        /// workbook with an ordinal, case-sensitive match, so "Sheet1" does not find "sheet1". Null
        /// throws ArgumentNullException, while an unmatched name or any other object type throws
        /// ArgumentException, both naming argName.
        /// </summary>
        private Excel.Worksheet GetWorksheet(object ws, string argName)
        {
            if (ws == null)
            {
                throw new ArgumentNullException(argName);
            }

            Excel.Worksheet worksheet = null;
            if (ws is string name)
            {
                foreach (Excel.Worksheet sheet in Globals.ThisAddIn.ActiveWorkbook.Worksheets)
                {
                    if (string.Equals(sheet.Name, name, StringComparison.Ordinal))
                    {
                        worksheet = sheet;
                        break;
                    }
                }
            }
            else
            {
                // A non-worksheet object gives null here and falls through to the
                // ArgumentException below.
                worksheet = ws as Excel.Worksheet;
            }

            if (worksheet == null)
            {
                throw new ArgumentException("Worksheet object or worksheet name expected", argName);
            }

            return worksheet;
        }

        /// <summary>
        /// Returns null when the sheet has no tagged table, the tag cannot be read, or no parameter
        /// has exactly that name.
        /// </summary>
        public string GetParam(object workSheet, string paramName)
        {
            string paramValue = null;
            var sheet = GetWorksheet(workSheet, nameof(workSheet));

            foreach (Excel.ListObject list in sheet.ListObjects)
            {
                // Every branch breaks, so only the first tagged table is searched even when it
                // lacks the parameter and a later table has it.
                if (list.HasRestExcelTag())
                {
                    NativeExcel.ListObject vstoList = Globals.Factory.GetVstoObject(list);
                    var tag = vstoList.GetRestExcelTag(null);
                    if (tag == null)
                    {
                        break;
                    }

                    var param = tag.reportQueryList.Params.Find(p => string.Equals(p.Name, paramName, StringComparison.Ordinal));
                    if (param == null)
                    {
                        break;
                    }

                    paramValue = param.Value;
                    break;
                }
            }

            return paramValue;
        }

        /// <summary>
        /// Uses the same lookup as GetParam but assigns into the tag's parameter list; it returns
        /// true only when the named parameter was found and set.
        /// </summary>
        public bool SetParam(object workSheet, string paramName, string paramValue)
        {
            bool updated = false;
            var sheet = GetWorksheet(workSheet, nameof(workSheet));

            foreach (Excel.ListObject list in sheet.ListObjects)
            {
                if (list.HasRestExcelTag())
                {
                    NativeExcel.ListObject vstoList = Globals.Factory.GetVstoObject(list);
                    var tag = vstoList.GetRestExcelTag(null);
                    if (tag == null)
                    {
                        break;
                    }

                    var param = tag.reportQueryList.Params.Find(p => string.Equals(p.Name, paramName, StringComparison.Ordinal));
                    if (param == null)
                    {
                        break;
                    }

                    param.Value = paramValue;
                    updated = true;
                    break;
                }
            }

            return updated;
        }

        /// <summary>
        /// IsCompleted is also true for canceled and faulted tasks, so a failed or cancelled
        /// refresh never keeps IsCompleted from turning true.
        /// </summary>
        private void CleanupRunningTasksList()
        {
            runningTasks.RemoveAll(task => task.IsCompleted || task.IsCanceled || task.IsFaulted);
        }

        public void RefreshAll()
        {
            CleanupRunningTasksList();
            HorizonRibbon.CheckSyncContext();
            // The ribbon task is stored so that a later IsCompleted call stays false until it
            // ends.
            runningTasks.Add(Globals.Ribbons.HorizonRibbon.RefreshAll());
        }

        public void RefreshList(object workSheet)
        {
            // The sheet is resolved first, so a bad argument throws before anything is pruned or
            // started.
            var sheet = GetWorksheet(workSheet, nameof(workSheet));
            CleanupRunningTasksList();
            HorizonRibbon.CheckSyncContext();

            foreach (Excel.ListObject list in sheet.ListObjects)
            {
                // Only the first tagged table is refreshed; on a sheet without one, nothing is
                // added and IsCompleted is unaffected.
                if (list.HasRestExcelTag())
                {
                    NativeExcel.ListObject vstoList = Globals.Factory.GetVstoObject(list);
                    runningTasks.Add(Globals.Ribbons.HorizonRibbon.RefreshList(vstoList, false));
                    break;
                }
            }
        }

        /// <summary>
        /// True when every tracked refresh has ended, and also when none was ever started.
        /// </summary>
        public Boolean IsCompleted()
        {
            CleanupRunningTasksList();
            return runningTasks.Count == 0;
        }
    }
}
