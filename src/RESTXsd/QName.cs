using SysExcel = Microsoft.Office.Interop.Excel;
using System;
using RestExcelAddIn.RESTParsers;
using System.Xml.Schema;
using System.Windows.Forms;

namespace RestExcelAddIn.RESTXsd
{
    public class QName
    {
        public string Prefix;
        public string LocalPart;

        public QName(string value, string DefaultPrefix = null)
        {
            Parse(value, out LocalPart, out Prefix, DefaultPrefix);
        }        

        /// <summary>
        /// Parse a constructed name into local name and prefix
        /// </summary>
        /// <param name="value"></param>
        /// <param name="local"></param>
        /// <param name="prefix"></param>
        /// <param name="DefaultPrefix"></param>
        public static void Parse(string value, out string local, out string prefix, string DefaultPrefix = null)
        {
            string[] sa = value.Split(':');
            if (sa.Length > 1)
            {
                prefix = sa[0]; local = sa[1];
            }
            else
            {
                prefix = DefaultPrefix == null ? "" : DefaultPrefix; local = sa[0];
            }
        }

        /// <summary>
        /// Return local part of qualified name
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetLocalPart(string value)
        {
            Parse(value, out string local, out _);
            return local;
        }
    }
}
