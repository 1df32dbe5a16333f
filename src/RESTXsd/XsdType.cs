using SysExcel = Microsoft.Office.Interop.Excel;
using System.Xml;
using System;
using System.Linq;
using RestExcelAddIn.RESTParsers;
using System.Collections.Generic;
using System.Xml.Schema;
using SimpleLogger;
using System.Windows.Forms;
using RestExcelAddIn.RESTConn;

namespace RestExcelAddIn.RESTXsd
{
    /// <summary>
    /// Class containing type XsdType, which describes program primitives.
    /// </summary>
    public class XsdType
    {
        // qualified type name
        public readonly string Name = "";
        public readonly string Namespace = "";

        // programmatic type (base type array defined in RestXsd class)
        public readonly XsdDefType DefType;
        public readonly Type SysType;
        public readonly XmlTypeCode TypeCode;

        // convert string from href to base types
        private readonly FromXmlFunc FromXml;

        // excel display
        public readonly ExcelType ExcelType;

        // write worksheet content into href
        public readonly ToXmlFunc ToXml;

        // additional information
        public readonly int MaxLength = -1;
        public readonly bool HasLookup;
        public readonly bool IsIrresolvable;
        public readonly bool IsComplex;

        // > enumeration - allowed values of atomic restrictions
        public readonly Dictionary<int, string> enumeration = new Dictionary<int, string>();

        /// <summary>
        /// Deliver a new instance of XsdType, defined by a xml schema type
        /// </summary>
        /// <param name="xsdSimpleType"></param>
        public XsdType(XmlSchemaSimpleType xsdSimpleType)
        {
            if (!(xsdSimpleType.Content is XmlSchemaSimpleTypeRestriction restriction)) { return; } // OK not a atomic typ
            XmlQualifiedName type = restriction.BaseTypeName;
            this.Name = type.Name;
            this.Namespace = type.Namespace;
            this.TypeCode = xsdSimpleType.TypeCode;
            // collect all restrictions
            // - maxLength

            foreach(XmlSchemaObject o in restriction.Facets)
            {
                if (o is XmlSchemaMaxLengthFacet)
                {
                    MaxLength = int.Parse(((XmlSchemaMaxLengthFacet)o).Value);
                }
                else if (o is XmlSchemaEnumerationFacet facet)
                {
                    // when key invalid > discard
                    if (int.TryParse(facet.Value, out int key) && facet.Annotation?.Items.Count > 0)
                    {
                        XmlNode[] nodes = ((XmlSchemaDocumentation)facet.Annotation.Items[0]).Markup;
                        if (enumeration.ContainsKey(key))
                        {
                            SimpleLog.Error($"\"{xsdSimpleType.QualifiedName}\" contains duplicate key \"{key}\"", true);
                            continue;
                        }
                        else if (nodes.Length > 0)
                        {
                            enumeration.Add(key, nodes[0].Value);
                        }
                        else
                        {
                            enumeration.Add(key, string.Empty);
                        }
                    }
                }
            }

            // get orignal default values back
            if (!RestXsd.DefTypes.TryGetValue(this.Name, out  XsdType orgType, false))
            {
                orgType = RestXsd.StringType; // never is needed
            }

            DefType = orgType.DefType;
            SysType = orgType.SysType;
            FromXml = orgType.FromXml;
            ExcelType = orgType.ExcelType;
            ToXml = orgType.ToXml;
            HasLookup = enumeration.Count > 0 && IsIntegralType(SysType);
        }

        /// <summary>
        /// Create new instance from a base type by using the predefined public initialized
        /// dictionary deftypes
        /// </summary>
        /// <param name="deftype"></param>
        /// <param name="systype"></param>
        /// <param name="fromXml"></param>
        /// <param name="excelType"></param>
        /// <param name="toXml"></param>
        public XsdType(XsdDefType deftype, Type systype, FromXmlFunc fromXml, ExcelType excelType, ToXmlFunc toXml)
        {
            DefType = deftype;
            SysType = systype;
            FromXml = fromXml;
            ExcelType = excelType;
            ToXml = toXml;
            IsIrresolvable = IsIrresolvableDefType(DefType);
            IsComplex = IsComplexType(SysType);
        }

        public static bool IsIntegralType(Type value) => value == typeof(sbyte) || value == typeof(byte) || value == typeof(short) || value == typeof(ushort) || value == typeof(int) || value == typeof(uint) || value == typeof(long) || value == typeof(ulong);
        public static bool IsDecimalType(Type value) => value == typeof(decimal) || value == typeof(float) || value == typeof(double);
        public static bool IsComplexType(Type value) => value == typeof(XsdHref) || value == typeof(XsdViewLink) || value == typeof(XsdInterimDate);

        public static bool IsIrresolvableDefType(XsdDefType deftype)
        {
            switch (deftype)
            {
                case XsdDefType.ForeignKeyStructure:
                case XsdDefType.ViewLinkStructure:
                case XsdDefType.InterimDateStructure:
                case XsdDefType.LimitType:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// If the type has a lookup field, the internal value type is wrong and string
        /// will be returned.
        /// </summary>
        /// <param name="FillLookup"></param>
        /// <returns></returns>
        public Type ValueTypeExt(bool FillLookup = false) => FillLookup && HasLookup ? RestXsd.StringType.SysType : SysType;

        public Type ValueTypeComplex()
        {
            if (SysType == typeof(XsdHref)) { return typeof(string); }
            if (SysType == typeof(XsdViewLink)) { return typeof(int); }
            if (SysType == typeof(XsdInterimDate)) { return typeof(DateTime); }
            return SysType;
        }

        /// <summary>
        /// Return proper excel type. Since some programmatic types can have a lookup
        /// type conversion should be a string and not the type itself.
        /// </summary>
        /// <param name="FillLookup"></param>
        /// <returns></returns>
        public ExcelType ExcelTypeExt(bool FillLookup = false) => FillLookup && HasLookup ? RestXsd.StringType.ExcelType : ExcelType;

        /// <summary>
        /// Parse a string value to the base type instance
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object ParseSimple(string value, bool FillLookup = false)
        {
            if (value == null) { return null; }
            if (DefType == XsdDefType.boolean) { value = value.ToLowerInvariant(); } // better safe then sorry
            object o = FromXml(value);
            if (FillLookup && HasLookup) // return enumeration
            {
                return enumeration.TryGetValue(Convert.ToInt32(o), out var val)
                       ? val
                       : RestXsd.StringType.FromXml(value);
            }
            return o;
        }

        /// <summary>
        /// Replace xsd value stored in obj with parsed value from string
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
		public void ParseComplex(ref object obj, string parent, string name, string value)
        {
            if (obj == null)
            {
                obj = GetInstance();
            }
            ((ComplexXsdType)obj).FromXml(parent, name, value);
        }

        public object ParseQueryProp(string value)
        {
            if (IsComplex)
            {
                return ((ComplexXsdType)GetInstance()).ParseQueryProp(value);
            }
            else
            {
                return value != null && value != "" ? FromXml(value) : null;
            }
        }

        public object[] ParseBetweenProp(string value)
        {
            object[] objects = new object[2];
            string[] valuearr = value?.Split(';');
            if(valuearr != null && valuearr.Length == 2)
            {
                objects[0] = ParseQueryProp(valuearr[0]);
                objects[1] = ParseQueryProp(valuearr[1]);
            }
            return objects;
        }

        /// <summary>
        /// Create a new instance of type
        /// </summary>
        /// <returns></returns>
        public object GetInstance() => SysType == null ? null : Activator.CreateInstance(SysType);
    }
}
