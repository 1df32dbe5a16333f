// The add-in's shared parts, set when the host starts it (see ThisAddIn).
using Microsoft.Office.Tools.Excel;

namespace RestExcelAddIn
{
    internal sealed class Globals
    {
        private static ThisRibbonCollection ribbons;

        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static ApplicationFactory Factory { get; set; }

        internal static ThisRibbonCollection Ribbons => ribbons ??= new ThisRibbonCollection(Factory.GetRibbonFactory());
    }
}
