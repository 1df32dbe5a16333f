/*
 * Holds an Excel number format and horizontal alignment, adapting the format string once, when it
 * is built.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn.RESTXsd
{
    public class ExcelType
    {
        public readonly string NumberFormat;
        public readonly XlHAlign HorizontalAlignment;
        public ExcelType(string numberFormat, XlHAlign horizontalAlignment, bool CheckDelphiTime = false)
        {
            // A trailing % is escaped, so "0.00%" becomes "0.00\%" and Excel shows a literal
            // percent sign instead of scaling the value by 100.
            if (numberFormat.EndsWith("%")) numberFormat = numberFormat.Remove(numberFormat.Length - 1, 1) + "\\%";

            // drop Delphi milliseconds (zzz) and turn Delphi minutes (n, nn) into Excel minutes
            if (CheckDelphiTime)
            {
                numberFormat = numberFormat.Replace("zzz", "");
                // An n or nn is turned into mm only next to a colon: "hh:nn:ss" becomes
                // "hh:mm:ss".
                numberFormat = Regex.Replace(numberFormat, @"((:)(n{1,2})|(n{1,2})(:))", "$2mm$5");
            }

            NumberFormat = numberFormat;
            HorizontalAlignment = horizontalAlignment;
        }
    }
}
