using RestExcelAddIn.RESTParsers;
using System;

namespace RestExcelAddIn.RESTXsd
{
    /// <summary>
    /// Holds an integer value with links to a view and a WADL. FromXml uses the parent name to
    /// route fields: a top-level "value" sets Value, and "href" under "view" or "wadl" sets that
    /// link. Both outputs show Value with the integer format.
    /// </summary>
    public class XsdViewLink : ComplexXsdType
    {
        public int Value;
        /// <summary>
        /// Created up front so FromXml can assign HRef without checking for null.
        /// </summary>
        public JalvodexPkHRef View = new JalvodexPkHRef();
        public JalvodexPkHRef Wadl = new JalvodexPkHRef();

        public void FromXml(string parent, string name, string value)
        {
            if (parent == null)
            {
                if ("value".Equals(name))
                    Value = (int)RestXsd.ToInt32(value);
            }
            else
            {
                if (parent == "view")
                {
                    if ("href".Equals(name))
                        View.HRef = value;
                }
                else if (parent == "wadl")
                {
                    if ("href".Equals(name))
                        Wadl.HRef = value;
                }
            }
        }

        public object GetExcelData() => Value;

        public object GetTableData() => Value;

        public bool TryChangeExcelFormat(out ExcelType exceltype)
        {
            exceltype = RestXsd.ExcelIntType;
            return false;
        }

        /// <summary>
        /// Query properties are not parsed for this type; null is returned.
        /// </summary>
        public object ParseQueryProp(string value) => null;
    }
}
