/*
 * Holds a URL path and an ordered list of query parameters, and converts between that form and a
 * query string. Split parses a string into Path and Params, and ToString rebuilds it with each
 * name and value URL-encoded. The Add, AddOrReplace and Remove methods return the same instance,
 * so calls can be chained. A WadlFilter can be read in (Add, UpdateFilter) or written back to
 * (ExportToFilter). The implicit conversions decode on the way in and encode on the way out, so a
 * string can be assigned directly in either direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace RestExcelAddIn.RESTConn
{
    public class QueryWithParams
    {
        /// <summary>
        /// Keeps insertion order and allows duplicate names through Add. AddOrReplace and Remove
        /// match names ignoring case.
        /// </summary>
        public List<QueryParam> Params { get; set; } = new List<QueryParam>();

        public string Path { get; set; }
        public QueryWithParams()
        {
        }
        /// <summary>
        /// Parses value into this instance. See Split for the null, empty and decode cases.
        /// </summary>
        public QueryWithParams(string value, bool decode = false)
        {
            Split(value, decode);
        }

        /// <summary>
        /// ScriptIgnore keeps Count out of JavaScriptSerializer output, because it is derived from
        /// Params.
        /// </summary>
        [ScriptIgnore]
        public int Count => Params.Count;
        public List<QueryParam> FindAll(Predicate<QueryParam> match) => Params.FindAll(match);

        public IEnumerable<IGrouping<string, QueryParam>> GroupBy(Func<QueryParam, string> keySelector)
            => Params.GroupBy(keySelector);

        public QueryWithParams Add(string name, string value)
        {
            Add(new QueryParam(name, value));
            return this;
        }

        public QueryWithParams Add(QueryParam qp)
        {
            Params.Add(qp);
            return this;
        }
        public QueryWithParams AddOrReplace(string name, string value)
        {
            AddOrReplace(new QueryParam(name, value));
            return this;
        }

        /// <summary>
        /// Removes every parameter whose name matches ignoring case, then appends qp at the end, so
        /// a replaced parameter changes position. For example, with a=1, LIMIT=5, b=2,
        /// AddOrReplace("limit","1") gives a=1, b=2, limit=1.
        /// </summary>
        public QueryWithParams AddOrReplace(QueryParam qp)
        {
            Params.RemoveAll(p => p.Name.Equals(qp.Name, StringComparison.InvariantCultureIgnoreCase));
            Params.Add(qp);
            return this;
        }

        public QueryWithParams Remove(string name)
        {
            Params.RemoveAll(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            return this;
        }

        /// <summary>
        /// A null filter leaves the list unchanged. Hidden parameters are skipped. A required
        /// parameter with an empty value is not added: its message goes to action, or an
        /// InvalidQueryException is thrown when action is null, which stops the remaining
        /// parameters from being added.
        /// </summary>
        public QueryWithParams Add(RESTWadl.WadlFilter filter, Action<string> action = null)
        {
            filter?.ForEach((param) =>
            {
                if (!param.Visible)
                    return;

                if (param.Required && param.EmptyValue)
                {
                    var msg = RestExcelAddIn.Strings.EmptyFilterParam + " \"" + param.Title + "\"";
                    if (action != null)
                    {
                        action.Invoke(msg);
                    }
                    else
                        throw new RESTWadl.InvalidQueryException(msg);
                }
                else
                {
                    Add(new QueryParam(param));
                }
            });

            return this;
        }

        /// <summary>
        /// Only names and values are encoded, not Path. For example, Path "/rest/a/query" with x="a
        /// b" and y="1&amp;2" gives "/rest/a/query?x=a+b&amp;y=1%262". With no parameters, only
        /// Path is returned.
        /// </summary>
        public override string ToString()
        {
            bool first = true;
            var sbuilder = new StringBuilder();
            sbuilder.Append(Path);

            Params.ForEach(param =>
            {
                sbuilder
                    .Append(first ? '?' : '&')
                    .Append(WebUtility.UrlEncode(param.Name))
                    .Append('=')
                    .Append(WebUtility.UrlEncode(param.Value));
                first = false;
            });

            return sbuilder.ToString();
        }

        /// <summary>
        /// With decode, path, names and values are decoded one by one after the split, so an
        /// encoded &amp; or = stays inside its value.
        /// </summary>
        public void Split(string value, bool decode = false)
        {
            // Parsed parameters are appended to the existing Params, which are not cleared first.
            // A null value changes nothing.
            string Decode(string s) => decode ? WebUtility.UrlDecode(s) : s;
            if (value == null)
                return;

            var parts = value.Split('?');
            Path = Decode(parts[0]);
            if (parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]))
            {
                var qparams = parts[1].Split('&');

                foreach (var param in qparams)
                {
                    if (string.IsNullOrWhiteSpace(param))
                        continue;

                    // The split is limited to two parts, so "f=a=b" gives name "f" and value
                    // "a=b". A segment without '=' gets an empty value, and empty segments such as
                    // those from "&&" are skipped above.
                    var parts2 = param.Split(new[] { '=' }, 2);
                    Add(Decode(parts2[0]), parts2.Length > 1 ? Decode(parts2[1]) : "");
                }

            }
        }

        /// <summary>
        /// Builds "/rest/{name}/{name}.wadl" from the object name that JalvodexPkHRef extracts from
        /// Path.
        /// </summary>
        public string GetWadlPath()
        {
            string objectName = RESTParsers.JalvodexPkHRef.ExtractObjectName(Path);
            return $"/rest/{objectName}/{objectName}.wadl";
        }
        /// <summary>
        /// Copies each parameter into the filter parameter of the same name, and skips names the
        /// filter lacks. A null value leaves the filter's value as it was. Foreign-key parameters
        /// also receive the Href and its Title, and the lookup is cleared when Href is null.
        /// </summary>
        public void ExportToFilter(int orgPk, RESTWadl.WadlFilter filter)
        {
            Params.ForEach(qparam =>
            {
                var fparam = filter[qparam.Name];
                if (fparam == null)
                    return;

                if (qparam.Value != null)
                    fparam.Value = qparam.Value;

                if (fparam.DefType == RESTXsd.XsdDefType.ForeignKeyStructure)
                {
                    fparam.LookupHref = qparam.Href;
                    if (qparam.Href != null)
                        fparam.LookupTitle = qparam.Href.Title;
                }
            });
        }

        public QueryWithParams UpdateFilter(RESTWadl.WadlFilter filter, Action<string> action = null)
        {
            // Keeps only the parameters named exactly limit, title or hierarchy (case-sensitive),
            // then rebuilds the rest from the filter. The same validation applies as in
            // Add(filter).
            Params.RemoveAll(qparam => !new string[] { "limit", "title", "hierarchy" }.Contains(qparam.Name));
            Add(filter, action);

            return this;
        }

        /// <summary>
        /// Each parameter is copied through its own Clone, so changes to the copy, such as those
        /// made by PreloadTableXsd, do not reach the original list.
        /// </summary>
        public QueryWithParams Clone()
        {
            var qparams = new QueryWithParams();
            Params.ForEach(param => qparams.Add(param.Clone()));
            qparams.Path = Path;
            return qparams;
        }

        public static implicit operator string(QueryWithParams qwp) => qwp.ToString();
        /// <summary>
        /// Converting from a string decodes, and converting to a string encodes through ToString,
        /// so a query string survives the round trip.
        /// </summary>
        public static implicit operator QueryWithParams(string value) => new QueryWithParams(value, true);
    }
}
