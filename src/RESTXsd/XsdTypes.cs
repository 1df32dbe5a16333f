/*
 * Dictionaries of XSD types keyed by type name, nested per file in XsdFiles and per organisation
 * key in XsdOrgs. DefTypes registers built-in types under their enum names and resolves lookups
 * with suffix-based fallbacks. XsdSchema and the namespace and location maps hold schema names and
 * locations.
 */
using System;
using System.Collections.Generic;

namespace RestExcelAddIn.RESTXsd
{
    public class XsdTypes : System.Collections.Generic.Dictionary<string, XsdType>
    {
        public XsdTypes() : base()
        {
        }
    }

    public class DefTypes : XsdTypes
    {
        public void Add(XsdDefType deftype, Type systype, FromXmlFunc fromXml, ExcelType excelType, ToXmlFunc toXml)
        {
            // The key is the enum's name, which the indexer below rebuilds the same way;
            // registering a type twice throws, as Dictionary.Add does.
            Add(deftype.ToString(), new XsdType(deftype, systype, fromXml, excelType, toXml));
        }

        public XsdType this[XsdDefType deftype]
        {
            // An unregistered type throws KeyNotFoundException.
            get { return this[deftype.ToString()]; }
        }

        /// <summary>
        /// Lookup order: the exact key, then any name ending in "ForeignKeyStructure" ignoring
        /// case, then, only with LazyType, names ending in "StringType". For example
        /// "OrderForeignKeyStructure" resolves to ForeignKeyStructureType.
        /// </summary>
        public bool TryGetValue(string key, out XsdType value, bool LazyType = false)
        {
            value = null;

            if (base.TryGetValue(key, out value))
            {
                ;
            }
            else if (key.EndsWith("ForeignKeyStructure", StringComparison.OrdinalIgnoreCase))
            {
                value = RestXsd.ForeignKeyStructureType;
            }
            else if (LazyType && key.EndsWith("StringType", StringComparison.OrdinalIgnoreCase))
            {
                value = RestXsd.StringType;
            }

            return (value != null);
        }
    }



    public class XsdFiles : Dictionary<string, XsdTypes>
    {

    }

    public class XsdOrgs : Dictionary<int, XsdFiles>
    {

    }

    public class XsdSchema
    {
        public XsdSchema(string name, bool isBaseType)
        {
            Name = name;
            Location = "";
            IsBaseType = isBaseType;
        }

        public string Name;
        public string Location;
        public bool IsBaseType;
    }
    public class XsdNamespaces : Dictionary<string, XsdSchema> { }
    public class XsdLocations : Dictionary<string, string> { }
}
