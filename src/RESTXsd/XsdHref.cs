/*
 * Models a linked value read from XML with an href and an optional title. FromXml sends top-level
 * href and title values to Init and SetTitle; once a title has been set, every output except the
 * WADL one uses it, and otherwise the id or the raw href is used.
 */
using RestExcelAddIn.RESTParsers;
using System.Windows.Forms;

namespace RestExcelAddIn.RESTXsd
{
    public class XsdHref : JalvodexPkHRef, ComplexXsdType
    {
        /// <summary>
        /// Records that a title was set at all, so even an empty title takes priority over the id.
        /// </summary>
        private bool hasTitle = false;

        public XsdHref()
        {
        }

        public XsdHref(string href) : base(href)
        {
        }

        public void SetHref(string value) => Init(value);

        public void SetTitle(string value)
        {
            hasTitle = true;
            Title = value;
        }

        public void FromXml(string parent, string name, string value)
        {
            // Values under a nested element (non-null parent) are ignored.
            if (parent == null && name != null)
            {
                if (name == "href")
                {
                    Init(value);
                }
                else if (name == "title")
                {
                    SetTitle(value);
                }
            }
        }

        public bool HasTitle => hasTitle;

        public object GetExcelData()
        {
            return hasTitle ? Title : (object)id;
        }

        public object GetTableData()
        {
            return hasTitle ? Title : (object)HRef;
        }

        public bool TryChangeExcelFormat(out ExcelType exceltype)
        {
            // Always the string format; false means no format change is requested.
            exceltype = RestXsd.ExcelStrType;
            return false;
        }

        public string GetWadlData() => id;

        public object ParseQueryProp(string value) => null;
    }

    
}
