using System;
using System.Linq;
using System.Xml.Serialization;

namespace RestExcelAddIn.RESTXsd
{
    // Convert internal object to XML string
    public delegate string ToXmlFunc(object value);

    // Convert XML string to internal object
    public delegate object FromXmlFunc(string value);


    internal interface ComplexXsdType
    {
        // Convert from string
        void FromXml(string parent, string name, string value);
        // Convert to object to return on Excel Sheet
        object GetExcelData();
        // Convert to table
        object GetTableData();
        // Evaluate to simple type if value can be converted to Excel type data
        bool TryChangeExcelFormat(out ExcelType exceltype);
        // Convert string value to internal type supported by Excel
        object ParseQueryProp(string value);
    }
}
