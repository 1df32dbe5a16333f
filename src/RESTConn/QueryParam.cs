/*
 * Holds one query parameter as a name and value, optionally with an XsdHref that supplies the
 * lookup query (its HRef) and receives the lookup title. A parameter built from a WadlFilterParam
 * takes its name, lookup Href and value, and lowercases the value when the declared type is
 * boolean. The implicit string conversion yields Value.
 */
using RestExcelAddIn.RESTWadl;
using RestExcelAddIn.RESTXsd;
using System.Web.Script.Serialization;

namespace RestExcelAddIn.RESTConn
{
    public class QueryParam : LookupParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public XsdHref Href { get; set; }
        public QueryParam()
        {
        }
        public QueryParam(string name, string value)
        {
            Name = name;
            Value = value;
        }
        public QueryParam(WadlFilterParam param)
        {
            Name = param.Name;
            Href = param.LookupHref;

            // Boolean values are lowercased, e.g. "True" becomes "true"; a null value stays null
            // through the ?. operator.
            if (param.DefType == RestExcelAddIn.RESTXsd.XsdDefType.boolean)
                Value = param.Value?.ToLowerInvariant();
            else
                Value = param.Value;
        }
        public QueryParam(string name, string value, XsdHref href)
        {
            Name = name;
            Value = value;
            Href = href;
        }

        public QueryParam Clone() => new QueryParam(Name, Value, Href);

        /// <summary>
        /// [ScriptIgnore] keeps these derived lookup properties out of JavaScriptSerializer output.
        /// </summary>
        [ScriptIgnore] public bool HasLookupTitleQuery => !string.IsNullOrEmpty(Href?.HRef);
        [ScriptIgnore] public string LookupTitleQuery => Href?.HRef;
        [ScriptIgnore] public bool HasLookupTitle => Href?.HasTitle ?? false;
        /// <summary>
        /// Write-only: when there is no Href the assigned title is dropped.
        /// </summary>
        public string LookupTitle { set { if (Href != null) Href.Title = value; } }
        /// <summary>
        /// qp must not be null, since the conversion reads qp.Value directly.
        /// </summary>
        public static implicit operator string(QueryParam qp)
        {
            return qp.Value;
        }
    }
}
