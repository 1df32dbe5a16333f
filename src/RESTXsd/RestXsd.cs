/*
 * Central static tables that map XML Schema types to .NET types, parsers, serializers and Excel
 * cell formats, plus a per-organisation cache of loaded schema types. DefTypes holds one XsdType
 * per built-in XSD name, built from the ExcelType constants and inline lambdas; StringType,
 * DateType and ForeignKeyStructureType are read out of it afterwards, so field order matters.
 * ResolveType checks built-in types first, then the namespace map and the xsdorgs cache, while
 * ResolveLazyType checks built-in names by local part only; both fall back to StringType with a
 * warning. ClearXsdCache empties xsdorgs.
 */
using SysExcel = Microsoft.Office.Interop.Excel;
using System.Xml;
using System;
using System.Linq;
using RestExcelAddIn.RESTParsers;
using System.IO;
using System.Xml.Schema;
using System.Globalization;
using SimpleLogger;
using System.Windows.Forms;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTXsd;

namespace RestExcelAddIn.RESTXsd
{
    /// <summary>
    /// Static class containing predefinitions, namespace resolvement and cache for all 
    /// xsd schemas.
    /// </summary>
    public class RestXsd
    {
        /// <summary>
        /// Each ExcelType pairs an Excel number format with a horizontal alignment; "@" is Excel's
        /// text format, "0" shows whole numbers without decimals and "0.00" always shows two
        /// decimal places, so 3.456 displays as 3.46 while the cell keeps the full number.
        /// </summary>
        public static readonly ExcelType ExcelStrType = new ExcelType("@", SysExcel.XlHAlign.xlHAlignLeft, false);
        public static readonly ExcelType ExcelIntType = new ExcelType("0", SysExcel.XlHAlign.xlHAlignRight, false);
        public static readonly ExcelType ExcelDecType = new ExcelType("0.00", SysExcel.XlHAlign.xlHAlignRight, false);
        /// <summary>
        /// These patterns come from the current culture when the class is first initialised, so
        /// changing the culture later does not change them; with en-US the short date pattern is
        /// M/d/yyyy.
        /// </summary>
        public static readonly ExcelType ExcelDateType = new ExcelType(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, SysExcel.XlHAlign.xlHAlignLeft, false);
        public static readonly ExcelType ExcelDateTimeType = new ExcelType(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, SysExcel.XlHAlign.xlHAlignLeft, false);
        public static readonly ExcelType ExcelTimeType = new ExcelType(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, SysExcel.XlHAlign.xlHAlignLeft, false);
        /// <summary>
        /// The backslashes make Excel print B and P as literal text after the date instead of
        /// reading them as format codes.
        /// </summary>
        public static readonly ExcelType ExcelInterimDateType = new ExcelType(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " \\B\\P.00", SysExcel.XlHAlign.xlHAlignLeft, false);

        public static readonly string ForeignKeyTypeName = "foreignkey";
        public static readonly string InterimDateTypeName = "interimdate";
        public static readonly string ViewLinkTypeName = "viewlink";
        public static readonly string LimitTypeTypeName = "limittype";

        /// <summary>
        /// The collection initializer passes each brace group to the five-argument Add of DefTypes:
        /// XSD type, .NET type, parser from text, Excel format and serializer to text. The lambdas
        /// read gDay, DateToXml and other later-declared statics only when called, so they work
        /// although those fields are initialised after this one. XSD byte is signed, hence sbyte.
        /// The foreign key, view link and interim date entries have a null parser; XsdType treats
        /// their .NET types as complex and parses through a created instance instead.
        /// </summary>
        public static readonly DefTypes DefTypes = new DefTypes {
              // string and character type, default excel format is string (@), default alignment is left
              {XsdDefType.ENTITIES,         typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.ENTITY,           typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.ID,               typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.IDREF,            typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.IDREFS,           typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.language,         typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.Name,             typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.NCName,           typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.NMTOKEN,          typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.NMTOKENS,         typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.normalizedString, typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.QName,            typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.@string,          typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.token,            typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.anyURI,           typeof(string), s =>s, ExcelStrType, o => o.ToString() }
            , {XsdDefType.NOTATION,         typeof(string), s =>s, ExcelStrType, o => o.ToString() }
              // date types and standard formats for output
            , {XsdDefType.date,     typeof(DateTime), s => XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.Unspecified), ExcelDateType    ,                   d => ((DateTime)d).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}
            , {XsdDefType.dateTime, typeof(DateTime), s => XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.Unspecified), ExcelDateTimeType,                   d => ((DateTime)d).ToString("yyyy-MM-ddTHH\\:mm\\:ss.fffzzz", CultureInfo.InvariantCulture)}
            , {XsdDefType.time,     typeof(DateTime), s => XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.Unspecified), ExcelTimeType    ,                   d => ((DateTime)d).ToString("HH\\:mm\\:ss.fffzzz", CultureInfo.InvariantCulture)}
            , {XsdDefType.gDay,     typeof(DateTime), s => DateTime.ParseExact(s, gDay, CultureInfo.InvariantCulture, DateTimeStyles.None),   ExcelDateType,           d => ((DateTime)d).ToString(gDay[0], CultureInfo.InvariantCulture)}
            , {XsdDefType.gMonth,   typeof(DateTime), s => DateTime.ParseExact(s, gMonth, CultureInfo.InvariantCulture, DateTimeStyles.None),  ExcelDateType,           d => ((DateTime)d).ToString(gMonth[0], CultureInfo.InvariantCulture)}
            , {XsdDefType.gMonthDay,typeof(DateTime), s => DateTime.ParseExact(s, gMonthDay, CultureInfo.InvariantCulture, DateTimeStyles.None),ExcelDateType,           d => ((DateTime)d).ToString(gMonthDay[0], CultureInfo.InvariantCulture)}
            , {XsdDefType.gYear,    typeof(DateTime), s => DateTime.ParseExact(s, gYear, CultureInfo.InvariantCulture, DateTimeStyles.None),   ExcelDateType,           d => ((DateTime)d).ToString(gYear[0], CultureInfo.InvariantCulture)}
            , {XsdDefType.gYearMonth,typeof(DateTime),s => DateTime.ParseExact(s, gYearMonth, CultureInfo.InvariantCulture, DateTimeStyles.None),ExcelDateType,           d => ((DateTime)d).ToString(gYearMonth[0], CultureInfo.InvariantCulture)}
            , {XsdDefType.duration, typeof(TimeSpan), s => XmlConvert.ToTimeSpan(s),             ExcelDateType,                                                     d => System.Xml.XmlConvert.ToString((TimeSpan)d)}
              // integral types, default excel format is integral (0), default alignment is right
            , {XsdDefType.@byte,                typeof(sbyte), s => XmlConvert.ToSByte(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.@int,                 typeof(int), s => XmlConvert.ToInt32(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.integer,              typeof(int), s => XmlConvert.ToInt32(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.negativeInteger,      typeof(int), s => XmlConvert.ToInt32(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.nonNegativeInteger,   typeof(int), s => XmlConvert.ToInt32(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.nonPositiveInteger,   typeof(int), s => XmlConvert.ToInt32(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.positiveInteger,      typeof(int), s => XmlConvert.ToInt32(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.@long,                typeof(long), s => XmlConvert.ToInt64(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.@short,               typeof(short), s => XmlConvert.ToInt16(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.unsignedLong,         typeof(ulong), s => XmlConvert.ToUInt64(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.unsignedInt,          typeof(uint), s => XmlConvert.ToUInt32(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.unsignedShort,        typeof(ushort), s => XmlConvert.ToUInt16(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.unsignedByte,         typeof(byte), s => XmlConvert.ToByte(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.base64Binary,         typeof(byte[]), s => Convert.FromBase64String(s), ExcelIntType, d => Convert.ToBase64String((byte[])d)}
            , {XsdDefType.hexBinary,            typeof(byte[]), s => HexToByteArray(s), ExcelIntType, d => ByteArrayToHex((byte[])d)}
            , {XsdDefType.boolean,              typeof(bool), s => XmlConvert.ToBoolean(s), ExcelIntType, d => ((bool)d ? "true" : "false") }
              // decimal types
            , {XsdDefType.@decimal,             typeof(decimal), s => XmlConvert.ToDecimal(s), ExcelDecType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
              // floating point and real types, always round trip double notation, default excel format is with two decimal digits (0.00), default alignment is right
            , {XsdDefType.@float,               typeof(float), s => XmlConvert.ToSingle(s), ExcelDecType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
            , {XsdDefType.@double,              typeof(double), s => XmlConvert.ToDouble(s), ExcelDecType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
              // complex foreign key type from href, always as is
            , {XsdDefType.ForeignKeyStructure,  typeof(XsdHref), null, ExcelStrType, o => o.ToString() }
              // complex aggregation view link type, always as is
            , {XsdDefType.ViewLinkStructure,    typeof(XsdViewLink), null, ExcelIntType, o => o.ToString() },
              // interim date type, alignment left
            { XsdDefType.InterimDateStructure,  typeof(XsdInterimDate), null, ExcelDateType, o => DateToXml(o)},
              // limittype
            { XsdDefType.LimitType, typeof(int), s => XmlConvert.ToInt32(s), ExcelIntType, d => Convert.ToString(d, CultureInfo.InvariantCulture)}
        };

        /// <summary>
        /// StringType is the fallback for every unresolved name in ResolveType and ResolveLazyType
        /// and in the XsdType schema constructor. These lookups must stay below DefTypes: static
        /// fields initialise in text order, and placed above it they would index a null DefTypes
        /// and make the type initialiser throw.
        /// </summary>
        public static readonly XsdType StringType       = DefTypes[XsdDefType.@string]; // safeguard
        public static readonly XsdType DateType         = DefTypes[XsdDefType.date]; // safeguard
        public static readonly XsdType ForeignKeyStructureType = DefTypes[XsdDefType.ForeignKeyStructure];

        /// <summary>
        /// Cache of loaded schema types, nested as organisation key, then schema file location,
        /// then type name, exactly as ResolveType reads it; ClearXsdCache empties it.
        /// </summary>
        public static XsdOrgs xsdorgs = new XsdOrgs();
        public static RestTaskFactory factory = new RestTaskFactory();

        // patterns
        private static readonly string[] gDay = new string[] { "--dd", "--ddK" };
        /// <summary>
        /// Each pattern array lists the accepted forms of one XSD g-type for DateTime.ParseExact,
        /// which tries every entry; the K variants accept a trailing time zone and the yyyyy
        /// variants accept five-digit years. The matching ToXml serializers format with entry 0
        /// only, which has no zone specifier, so no zone is written back.
        /// </summary>
        private static readonly string[] gMonth = new string[] { "--MM", "--MMK" };
        private static readonly string[] gMonthDay = new string[] { "--MM-dd", "--MM-ddK" };
        private static readonly string[] gYear = new string[] { "yyyy", "yyyyK", "yyyyy", "yyyyyK" };
        private static readonly string[] gYearMonth = new string[] { "yyyy-MM", "yyyy-MMK", "yyyyy-MM", "yyyyy-MMK" };
        private static readonly string[] gMonthasd = new string[] { "yyyy-MM-ddThh\\:mm\\:ss", "yyyy-MM-ddK" };

        #region HEX byte array handler 
        /// <summary>
        /// Precomputed pair of uppercase hex characters for every byte value, built once at class
        /// initialisation so ByteArrayToHex needs no per-byte string formatting.
        /// </summary>
        private static readonly uint[] _lookup32 = CreateLookup32();

        private static uint[] CreateLookup32()
        {
            var result = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                string s = i.ToString("X2");
                // Packs both characters into one uint, the first in the low 16 bits and the second
                // in the high 16 bits: for i = 171, s is "AB" and the entry is 65 + (66 << 16).
                result[i] = (uint)(s[0]) + ((uint)s[1] << 16);
            }
            return result;
        }

        private static Byte[] HexToByteArray(String hex)
        {
            // Two characters make one byte, so an odd count cannot be split; an empty string
            // passes and yields an empty array.
            if (hex.Length % 2 == 1)
                throw new InvalidDataException("HEX string must be of even length!");

            Byte[] bytes = new Byte[hex.Length / 2];
            // Walks the pairs from the end; the pair starting at index i fills byte i / 2 (i >>
            // 1), so the direction does not change the result.
            for (int i = hex.Length - 2; i >= 0; i -= 2)
            {
                int c1 = hex[i];
                int c2 = hex[i + 1];
                // Turns each character into its nibble for digits and both letter cases: '1' gives
                // 1, 'F' gives 'F' - ('A' - 10) = 15, and 'f' also gives 15.
                c1 -= c1 >= '0' && c1 <= '9' ? '0' : c1 >= 'a' && c1 <= 'f' ? 'a' - 10 : 'A' - 10;
                c2 -= c2 >= '0' && c2 <= '9' ? '0' : c2 >= 'a' && c2 <= 'f' ? 'a' - 10 : 'A' - 10;

                // A non-hex character already produced a meaningless nibble above, but this check
                // throws before the byte is stored.
                if (!Uri.IsHexDigit(hex[i]) || !Uri.IsHexDigit(hex[i + 1]))
                    throw new InvalidDataException($"Invalid HEX data: \"{hex[i]}{hex[i + 1]}\"");

                // High nibble from the first character, low nibble from the second: "1F" gives (1
                // << 4) | 15 = 31.
                bytes[i >> 1] = (Byte)((c1 << 4) | c2);
            }
            return bytes;
        }

        private static String ByteArrayToHex(Byte[] bytes)
        {
            var lookup32 = _lookup32;
            var result = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Casting to char keeps the low 16 bits, the first character, and shifting by 16
                // yields the second, so byte 171 becomes "AB"; output is uppercase because the
                // table was built with X2.
                var val = lookup32[bytes[i]];
                result[2 * i] = (char)val;
                result[2 * i + 1] = (char)(val >> 16);
            }
            return new string(result);
        }
        #endregion

        /// <summary>
        /// Standalone parser delegates doing the same conversions as the DefTypes lambdas; apart
        /// from ToStr, which returns its input, the ones built on XmlConvert, Convert,
        /// DateTime.ParseExact and HexToByteArray throw on text that does not fit instead of
        /// returning null.
        /// </summary>
        public static readonly FromXmlFunc ToStr = value => { return value; };														// string
        /// <summary>
        /// Unspecified mode gives a DateTime whose Kind is Unspecified, so the zzz serializers
        /// below print the local machine offset for it.
        /// </summary>
        public static readonly FromXmlFunc ToDateTime = value => { return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Unspecified); };  // date|dateTime
        public static readonly FromXmlFunc ToGDay = value => { return DateTime.ParseExact(value, gDay, CultureInfo.InvariantCulture, DateTimeStyles.None); }; // gDay
        public static readonly FromXmlFunc ToGMonth = value => { return DateTime.ParseExact(value, gMonth, CultureInfo.InvariantCulture, DateTimeStyles.None); }; // gMonth
        public static readonly FromXmlFunc ToGMonthDay = value => { return DateTime.ParseExact(value, gMonthDay, CultureInfo.InvariantCulture, DateTimeStyles.None); }; // gMonthDay
        public static readonly FromXmlFunc ToGYear = value => { return DateTime.ParseExact(value, gYear, CultureInfo.InvariantCulture, DateTimeStyles.None); }; // gYear
        public static readonly FromXmlFunc ToGYearMonth = value => { return DateTime.ParseExact(value, gYearMonth, CultureInfo.InvariantCulture, DateTimeStyles.None); }; // gYearMonth
        public static readonly FromXmlFunc ToTimeSpan = value => { return XmlConvert.ToTimeSpan(value); }; // duration
        public static readonly FromXmlFunc ToSByte = value => { return XmlConvert.ToSByte(value); }; // sbyte
        public static readonly FromXmlFunc ToDecimal = value => { return XmlConvert.ToDecimal(value); };	// decimal
        /// <summary>
        /// XSD integer is unbounded, but read through ToInt32 it is limited to
        /// -2147483648..2147483647; larger text throws OverflowException.
        /// </summary>
        public static readonly FromXmlFunc ToInt32 = value => { return XmlConvert.ToInt32(value); }; // int
        public static readonly FromXmlFunc ToInt64 = value => { return XmlConvert.ToInt64(value); }; // long
        public static readonly FromXmlFunc ToInt16 = value => { return XmlConvert.ToInt16(value); }; // short
        public static readonly FromXmlFunc ToUInt64 = value => { return XmlConvert.ToUInt64(value); }; // unsignedLong
        public static readonly FromXmlFunc ToUInt32 = value => { return XmlConvert.ToUInt32(value); }; // unsignedInt
        public static readonly FromXmlFunc ToUInt16 = value => { return XmlConvert.ToUInt16(value); }; //unsignedShort
        public static readonly FromXmlFunc ToByte = value => { return XmlConvert.ToByte(value); }; // unsignedByte
        public static readonly FromXmlFunc ToBase64Binary = value => { return Convert.FromBase64String(value); };// base64Binary
        public static readonly FromXmlFunc ToHexBinary = value => { return HexToByteArray(value); }; // hexBinary
        public static readonly FromXmlFunc ToBoolean = value => { return XmlConvert.ToBoolean(value); };// boolean
        public static readonly FromXmlFunc ToSingle = value => { return XmlConvert.ToSingle(value); }; // float
        public static readonly FromXmlFunc ToDouble = value => { return XmlConvert.ToDouble(value); }; // double
        public static readonly FromXmlFunc HrefToInt = value => { return JalvodexPkHRef.ExtractPk(value); }; // href
        public static readonly FromXmlFunc ToInterimDate = value => { return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Unspecified); };	// interimdate

        /// <summary>
        /// The date and number serializers below use the invariant culture, so their output does
        /// not depend on the user's regional settings.
        /// </summary>
        public static readonly ToXmlFunc StrToXml = value => value.ToString(); // string
        public static readonly ToXmlFunc DateToXml = value => ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);// date
        /// <summary>
        /// Writes milliseconds and an offset, so the time part looks like 13:05:09.120+01:00; for
        /// Local or Unspecified values zzz prints the local machine offset, for Utc it prints
        /// +00:00.
        /// </summary>
        public static readonly ToXmlFunc DateTimeToXml = value => ((DateTime)value).ToString("yyyy-MM-ddTHH\\:mm\\:ss.fffzzz", CultureInfo.InvariantCulture); // dateTime
        public static readonly ToXmlFunc TimeToXml = value => ((DateTime)value).ToString("HH\\:mm\\:ss.fffzzz", CultureInfo.InvariantCulture); // time
        public static readonly ToXmlFunc GDayToXml = value => ((DateTime)value).ToString(gDay[0], CultureInfo.InvariantCulture); //gDay
        public static readonly ToXmlFunc GMonthToXml = value => ((DateTime)value).ToString(gMonth[0], CultureInfo.InvariantCulture); // gMonth
        public static readonly ToXmlFunc GMonthDayToXml = value => ((DateTime)value).ToString(gMonthDay[0], CultureInfo.InvariantCulture); //gMonthDay
        public static readonly ToXmlFunc GYearToXml = value => ((DateTime)value).ToString(gYear[0], CultureInfo.InvariantCulture); //gYear
        public static readonly ToXmlFunc GYearMonthToXml = value => ((DateTime)value).ToString(gYearMonth[0], CultureInfo.InvariantCulture); //gYearMonth
        public static readonly ToXmlFunc DurationToXml = value => XmlConvert.ToString((TimeSpan)value); // duration
        /// <summary>
        /// The invariant culture keeps a dot as decimal separator: 1.5 is written "1.5" even where
        /// the user's culture would show "1,5".
        /// </summary>
        public static readonly ToXmlFunc NumberToXml = value => Convert.ToString(value, CultureInfo.InvariantCulture); // all as Number
        /// <summary>
        /// XSD booleans are lower case, while bool.ToString would give "True" and "False".
        /// </summary>
        public static readonly ToXmlFunc BooleanToXml = value => (bool)value ? "true" : "false"; // boolean
        public static readonly ToXmlFunc Base64BinaryToXml = value => Convert.ToBase64String((byte[])value); // base64Binary
        public static readonly ToXmlFunc HexBinaryToXml = value => ByteArrayToHex((byte[])value); // hexBinary

        /// <summary>
        /// Resolve a schema qualified type name into XsdType
        /// </summary>
        /// <param name="orgPk">The organisation</param>
        /// <param name="nss">Namespaces, where the type is defined (inline declarear)</param>
        /// <param name="qname">The name of the schema type to resolve.</param>
        /// <returns></returns>
        public static XsdType ResolveType(int orgPk, XsdNamespaces nss, string qname)
        {
            // Unprefixed names get the prefix "xmlns", so the namespace lookup below uses the
            // entry stored under that key: "xs:int" splits into prefix xs and name int, plain
            // "int" into xmlns and int.
            string name, prefix;
            QName.Parse(qname, out name, out prefix, "xmlns");

            // is it a restriction base
            bool isBaseType = DefTypes.TryGetValue(name, out XsdType value, false);
            // The custom structure types (foreign key, view link, interim date, limit type)
            // resolve by local name alone and skip the namespace map entirely.
            if (isBaseType && value.IsIrresolvable) { return value; }

            // then find namespace
            XsdSchema schema;
            // Without a namespace entry for the prefix, resolution fails even for a built-in name,
            // for example "int" when nss has no "xmlns" entry.
            if (nss.TryGetValue(prefix, out schema))
            {
                // namespace is predefined base type
                if (schema.IsBaseType)
                {
                    // A built-in namespace with an unknown name, such as xs:foo, falls back to
                    // StringType.
                    if (!isBaseType)
                    {
                        SimpleLog.Warning(qname + " -> Not resolved", true);
                        return StringType; // not found | unsupported
                    }
                    return value;
                }
                // known namespace -> already loaded?
                if (xsdorgs.TryGetValue(orgPk, out var files)
                    && nss.TryGetValue(prefix, out schema)
                    && files.TryGetValue(schema.Location, out var types)
                    && types.TryGetValue(name, out XsdType type))
                {
                    // Found in the cache under this organisation, the schema file's Location and
                    // the local name; when the prefix points to a non-built-in schema, a matching
                    // built-in name is ignored and only this cache counts.
                    return type;
                }
            }
            // Reached when the prefix is unknown or the cache has no such organisation, file or
            // type; callers get the string type instead of null.
            SimpleLog.Warning(qname + " -> Not resolved", true);
            return StringType; // not found | unsupported
        }

        /// <summary>
        /// Lazy look up of schema qualified type name -> XsdType
        /// </summary>
        /// <param name="qname">The name of the schema type to resolve.</param>
        /// <returns></returns>
        public static XsdType ResolveLazyType(string qname)
        {
            // Ignores prefix and namespace map: "tns:int" resolves to the built-in int even if tns
            // names a custom schema, and cached schema types are never found here.
            if (DefTypes.TryGetValue(QName.GetLocalPart(qname), out XsdType type, true))
            {
                return type;
            }
            SimpleLog.Warning(qname + " -> Not resolved with lazy type", true);
            return StringType; // not found | unsupported
        }

        /// <summary>
        /// Remove cached xsd schemas and base types in memomory
        /// </summary>
        public static void ClearXsdCache()
        {
            // Clears from the inside out; each collection is cleared only after its own foreach
            // over it has finished, so none is changed while being enumerated.
            foreach (var org in xsdorgs)
            {
                foreach (var file in org.Value)
                {
                    foreach (var type in file.Value)
                    {
                        // Enumeration dictionaries are emptied in place, so XsdType objects still
                        // held elsewhere lose their lookup texts while their HasLookup keeps the
                        // value set at construction.
                        type.Value.enumeration.Clear();
                    }
                    file.Value.Clear();
                }
                org.Value.Clear();
            }
            xsdorgs.Clear();
        }
    }
}
