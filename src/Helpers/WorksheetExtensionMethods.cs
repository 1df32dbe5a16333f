using System;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using System.Runtime.ExceptionServices;

namespace RestExcelAddIn.Helpers
{
    /// <summary>
    /// Extension methods for Excel.Workbook and Excel.Worksheet objects.
    /// </summary>
    internal static class WorksheetExtensionMethods
    {

        #region Constants

        private const int MaxSheetName = 31;

        #endregion

        #region Public Methods

        [HandleProcessCorruptedStateExceptions]
        public static Microsoft.Office.Tools.Excel.Workbook GetVstoObject(this Microsoft.Office.Interop.Excel.Workbook wb)
        {
            var result = default(Microsoft.Office.Tools.Excel.Workbook);

            if (null != wb)
                try
                {
                    result = Globals.Factory.GetVstoObject(wb);
                }
                catch (AccessViolationException)
                {
                    throw new VstoObjectException(Strings.FailedToGetVSTOObject);
                }

            return result;

        }

        [HandleProcessCorruptedStateExceptions]
        public static Microsoft.Office.Tools.Excel.Worksheet GetVstoObject(this Microsoft.Office.Interop.Excel.Worksheet ws)
        {
            var result = default(Microsoft.Office.Tools.Excel.Worksheet);

            if (null != ws)
                try
                {
                    result = Globals.Factory.GetVstoObject(ws);
                }
                catch (AccessViolationException)
                {
                    throw new VstoObjectException(Strings.FailedToGetVSTOObject);
                }

            return result;
        }

        #endregion

        #region GetProperty



        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="ws">The ws.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static string GetProperty(this Microsoft.Office.Interop.Excel.Worksheet ws, string name)
        {

            foreach (CustomProperty customProperty in ws.CustomProperties)
                if (customProperty.Name == name)
                    return customProperty.Value;

            return null;

        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="ws">The ws.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static string GetProperty(this Microsoft.Office.Tools.Excel.Worksheet ws, string name)
        {

            foreach (CustomProperty customProperty in ws.CustomProperties)
                if (customProperty.Name == name)
                    return customProperty.Value;

            return null;

        }

        #endregion

        #region SetProperty

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="ws">The ws.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetProperty(this Microsoft.Office.Interop.Excel.Worksheet ws, string name, string value)
        {

            var exists = false;

            CustomProperties customProperties = ws.CustomProperties;

            foreach (CustomProperty customProperty in customProperties)
                if (customProperty.Name == name)
                {
                    exists = true;
                    customProperty.Value = value;
                }

            if (!exists)
                customProperties.Add(name, value);

        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="ws">The ws.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetProperty(this Microsoft.Office.Tools.Excel.Worksheet ws, string name, string value)
        {

            var exists = false;

            CustomProperties customProperties = ws.CustomProperties;

            foreach (CustomProperty customProperty in customProperties)
                if (customProperty.Name == name)
                {
                    exists = true;
                    customProperty.Value = value;
                }

            if (!exists)
                customProperties.Add(name, value);

        }

        #endregion

        /// <summary>
        /// Creates a valid name with no invalid characters found and the length no longer than the maximum <seealso cref="MaxSheetName"/>.
        /// </summary>
        internal static string CreateValidWorksheetName(string name)
        {

            // create StringBuilder object of name up to MAX_SHEETNAME characters long
            StringBuilder sb;

            if (name.Length <= MaxSheetName)
                sb = new StringBuilder(name);
            else
                sb = new StringBuilder(name, 0, MaxSheetName, MaxSheetName);

            // trim invalid characters
            for (var i = 0; i < sb.Length; i++)
                switch (sb[i])
                {
                    case '\\':
                    case '/':
                    case '?':
                    case '*':
                    case '[':
                    case ']':
                    case ':':
                        sb[i] = '_';
                        break;
                }

            // re-create string from StringBuilder object
            var result = sb.ToString();

            return result;

        }

        private static bool AnotherPageNameExists(this Microsoft.Office.Interop.Excel.Worksheet ws, string excelname)
        {
            var exists = false;

            var wb = Globals.ThisAddIn.ActiveWorkbook;

            // Every sheet counts, with or without a table.
            if (null != wb)
                foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in wb.Worksheets)
                    exists |= !sheet.Equals(ws) && sheet.Name.Equals(excelname, StringComparison.Ordinal);

            return exists;

        }

        /// <summary>
        /// Adds the sheet counter to the sheetname string.
        /// </summary>
        /// <param name="sheetname">The sheetname.</param>
        /// <param name="count">The counter.</param>
        /// <returns></returns>
        public static string AddSheetCounter(string sheetname, int count)
        {

            var counter = $"({count})";
            

            // either add counter to name or, if name is too long, _replace_ the end of the name with the counter text so that everything fits.
            if (counter.Length + sheetname.Length > MaxSheetName)
                sheetname = sheetname.Substring(0, MaxSheetName - counter.Length) + $"({count})";
            else
                sheetname += $"({count})";

            return sheetname;

        }

        /// <summary>
        /// Renames the specified ws.
        /// </summary>
        /// <param name="ws">The ws.</param>
        /// <param name="name">The name.</param>
        public static void Rename(this Microsoft.Office.Interop.Excel.Worksheet ws, string name, string oldname)
        {

            var sheetname = CreateValidWorksheetName(name);

            var wsname = ws.Name;
            // start off with unadorned name
            var excelname = sheetname;

            // need to check that no other sheet has tagged this name
            var count = 0;
            while (ws.AnotherPageNameExists(excelname))
                excelname = AddSheetCounter(sheetname, ++count);


            // if still using a default name, always rename sheets to match in case of rename
            var oldDefault = false;

            if (null != oldname)
            {
                var oldsheetname = CreateValidWorksheetName(oldname);
                var oldexcelname = oldsheetname;
                for (count = 1; count < 11; count++)
                    if (wsname.Equals(oldexcelname))
                        oldDefault = true;
                    else
                        oldexcelname = AddSheetCounter(oldsheetname, count);
            }


            if (wsname.StartsWith("Sheet") | oldDefault)
                ws.Name = excelname;

        }

        public static RestExcelTag ListObjectTag(this Microsoft.Office.Interop.Excel.Worksheet ws)
        {
            RestExcelTag result = null;

            foreach (Microsoft.Office.Interop.Excel.ListObject listObject in ws.ListObjects)
                if (listObject.HasRestExcelTag())
                {
                    result = Globals.Factory.GetVstoObject(listObject).GetRestExcelTag();

                    if (null != result)
                        break;
                }

            return result;
        }

        /// <summary>
        /// Determines whether [is empty] the specified ws.
        /// </summary>
        /// <param name="ws">The ws.</param>
        /// <returns></returns>
        public static bool IsEmpty(this Microsoft.Office.Interop.Excel.Worksheet ws)
        {
            Range used = ws.UsedRange;

            var rows = used.Rows.Count;
            var cols = used.Columns.Count;
            var val = Convert.ToString(used.Cells[1, 1].Value2);

            return rows == 1 && cols == 1 && string.IsNullOrEmpty(val);

        }

        public static Microsoft.Office.Interop.Excel.Worksheet ReplaceWithNew(this Microsoft.Office.Interop.Excel.Worksheet oldws)
        {
            var app = Globals.ThisAddIn.Application;

            app.DisplayAlerts = false;

            try
            {
                var name = oldws.Name;
                var ws = app.Worksheets.Add(oldws);
                oldws.Delete();

                ws.Name = name;

                return ws;
            }
            finally
            {
                app.DisplayAlerts = true;
            }

        }

    }

}
