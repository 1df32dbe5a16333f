/*
 * Extension methods on Excel tables (ListObject), in both interop and VSTO wrapper forms. They
 * clear a table and return the title cell one row above its header, and find that title cell. They
 * tell whether a table's Comment holds a GUID, and give a "name (sheet)" label. The main path
 * resolves a table's RestExcelTag in three steps: first the Tag cached on the VSTO wrapper, then
 * JSON stored in a sheet property keyed by the Comment GUID, and otherwise a RestTagException.
 */
using System;
using Microsoft.Office.Interop.Excel;
using RestExcelAddIn.RESTConn;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using System.Reflection;
using System.Globalization;
using System.Drawing;
using DrawingImage = System.Drawing.Image;
using DrawingIcon = System.Drawing.Icon;
using DrawingBitmap = System.Drawing.Bitmap;
using SimpleLogger;

namespace RestExcelAddIn.Helpers
{
    internal static class ListObjectExtensionMethods
    {
        /// <summary>
        /// Wraps the interop table in its VSTO object, then uses the VSTO overload below.
        /// </summary>
        public static Range ClearTable(this ListObject list)
        {
            return ClearTable(Globals.Factory.GetVstoObject(list));
        }
        public static Range ClearTable(this Microsoft.Office.Tools.Excel.ListObject vstoList)
        {
            // The header range is read before Delete so that the title cell can still be returned
            // after the table is gone.
            Range headerRange = vstoList.HeaderRowRange;
            try
            {
                // Moves one row up to the title row. If the header sits in row 1 the offset throws
                // and is ignored, so headerRange stays the header row and that row's first cell is
                // returned instead.
                headerRange = headerRange.Offset[-1, 0];
                headerRange.Clear();
            }
            catch // Ignore error at title
            {
            }

            vstoList.Delete();
            return headerRange.Cells[1, 1]; // Return title
        }

        /// <summary>
        /// Same title-cell lookup as ClearTable, but nothing is cleared or deleted.
        /// </summary>
        public static Range GetTitleTopLeft(this Microsoft.Office.Tools.Excel.ListObject vstoList)
        {
            Range headerRange = vstoList.HeaderRowRange;
            try
            {
                headerRange = headerRange.Offset[-1, 0];
            }
            catch // Ignore error at title
            {
            }
            return headerRange.Cells[1, 1]; // Return title
        }

        /// <summary>
        /// Only checks that the Comment parses as a GUID. It does not check that a stored tag
        /// exists, so GetRestExcelTag can still throw for a table that returns true here.
        /// </summary>
        public static bool HasRestExcelTag(this ListObject list)
        {
            if (string.IsNullOrWhiteSpace(list.Comment))
                return false;
            Guid guid;
            if (!Guid.TryParse(list.Comment, out guid))
                return false;

            return true;
        }

        /// <summary>
        /// Outcomes: a blank Comment returns null. A cached Tag returns the tag, or null if it is
        /// not a RestExcelTag. A non-GUID Comment returns null. A GUID Comment with no sheet, or
        /// with an empty sheet property, throws RestTagException.
        /// </summary>
        public static RestExcelTag GetRestExcelTag(this Microsoft.Office.Tools.Excel.ListObject vstoList, Microsoft.Office.Tools.Excel.Worksheet vstoSheet = null)
        {
            if (string.IsNullOrWhiteSpace(vstoList.Comment))
                return null;
            var tag = vstoList.Tag;
            if (tag != null)
            {
                if (!(tag is RestExcelTag))
                    return null;
                return tag as RestExcelTag;
            }
            Guid guid;
            if (!Guid.TryParse(vstoList.Comment, out guid))
                return null;
            if (vstoSheet != null)
            {
                string strTag = vstoSheet.GetProperty(vstoList.Comment);

                if (!string.IsNullOrWhiteSpace(strTag))
                {
                    tag = RestExcelTag.FromJson(strTag);
                    // Caches the parsed tag on the wrapper, so later calls return it from the Tag
                    // check without reading the sheet property again.
                    vstoList.Tag = tag;
                    return tag as RestExcelTag;
                }
            }

            string name = vstoList.GetDisplayName();
            throw new RestTagException(string.Format(CultureInfo.CurrentCulture, Strings.NotExistRestExcelTag, name));
        }

        /// <summary>
        /// Calls GetRestExcelTag without a sheet. So a table with a GUID Comment but no cached Tag
        /// always ends in the exception, which becomes null here.
        /// </summary>
        public static RestExcelTag GetRestExcelTagOrNull(this Microsoft.Office.Tools.Excel.ListObject vstoList)
        {
            try
            {
                return vstoList.GetRestExcelTag();
            }
            catch (RestTagException)
            {
                return null;
            }
        }

        /// <summary>
        /// Example: table "Table1" on sheet "Data" gives "Table1 (Data)". If the parent is not a
        /// Worksheet, only the table name is returned.
        /// </summary>
        public static string GetDisplayName(this Microsoft.Office.Tools.Excel.ListObject vstoList)
        {
            string sheetName = "";
            if (vstoList.Parent is Worksheet)
                sheetName = (vstoList.Parent as Worksheet).Name;
            if (!string.IsNullOrEmpty(sheetName))
                sheetName = " (" + sheetName + ")";
            return vstoList.Name + sheetName;
        }
    }
}
