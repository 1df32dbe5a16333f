// Stand-in for the REST server the add-in talks to: filters a view's rows by the query's parameter
// values, each with the operator its WADL declares (0 =, 1 <>, 2 <, 3 <=, 4 >, 5 >=, 6 between "a;b"
// with either side empty, 7 begins with). An empty value means no filter. A value that does not
// parse raises ParamError, which the server answers as an in-stream EConvertError.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RestServer
{
    class ParamError : Exception
    {
        public ParamError(string message) : base(message) { }
    }

    static class Filters
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static List<Dictionary<string, string>> Apply(View view, HttpRequest request)
        {
            var tests = new List<Func<Dictionary<string, string>, bool>>();
            foreach (var p in view.Params)
            {
                string value = request.Param(p.Name);
                if (!string.IsNullOrEmpty(value))
                    tests.Add(Build(p, value));
            }
            return view.Table.Rows.Where(r => tests.All(t => t(r))).ToList();
        }

        static Func<Dictionary<string, string>, bool> Build(Param p, string value)
        {
            if (p.Operator == 6)
            {
                int semi = value.IndexOf(';');
                if (semi < 0) throw new ParamError($"Parameter {p.Name}: \"{value}\" is not a range \"from;to\"");
                string a = value.Substring(0, semi), b = value.Substring(semi + 1);
                IComparable lo = a.Length == 0 ? null : Parse(p, a, false);
                IComparable hi = b.Length == 0 ? null : Parse(p, b, false);
                return row =>
                {
                    var v = RowValue(p, row);
                    return v != null && (lo == null || Compare(v, lo) >= 0) && (hi == null || Compare(v, hi) <= 0);
                };
            }
            if (p.Operator == 7)
            {
                if (p.LocalType != "string") Parse(p, value, false); // only checks the value
                return row => row.TryGetValue(p.Field, out var raw) && raw.StartsWith(value, true, Inv);
            }

            IComparable x = Parse(p, value, false);
            return row =>
            {
                var v = RowValue(p, row);
                if (v == null) return p.Operator == 1;
                int c = Compare(v, x);
                switch (p.Operator)
                {
                    case 0: return c == 0;
                    case 1: return c != 0;
                    case 2: return c < 0;
                    case 3: return c <= 0;
                    case 4: return c > 0;
                    default: return c >= 0;
                }
            };
        }

        static int Compare(IComparable a, IComparable b) =>
            a is string sa && b is string sb ? string.Compare(sa, sb, Inv, CompareOptions.IgnoreCase) : a.CompareTo(b);

        static IComparable RowValue(Param p, Dictionary<string, string> row)
        {
            if (!row.TryGetValue(p.Field, out var raw) || raw.Length == 0) return null;
            return Parse(p, raw, true);
        }

        /// <summary>
        /// Parses a parameter value (or, with fromRow, a stored row value) into something comparable,
        /// by the parameter's type. Row dates may carry a time; a gYearMonth parameter compares months.
        /// </summary>
        static IComparable Parse(Param p, string s, bool fromRow)
        {
            try
            {
                switch (p.LocalType)
                {
                    case "string":
                        return s;
                    case "integer":
                    case "int":
                    case "ForeignKeyStructure":
                        return decimal.Parse(s, NumberStyles.AllowLeadingSign, Inv);
                    case "double":
                    case "decimal":
                        return decimal.Parse(s, NumberStyles.Float, Inv);
                    case "boolean":
                        switch (s.ToLowerInvariant())
                        {
                            case "true": case "1": return true;
                            case "false": case "0": return false;
                        }
                        throw new FormatException();
                    case "date":
                        return fromRow ? ParseDateTime(s).Date : ParseDate(s);
                    case "dateTime":
                        return ParseDateTime(s);
                    case "gYearMonth":
                        {
                            var d = fromRow ? ParseDateTime(s) : DateTime.ParseExact(s, "yyyy-MM", Inv);
                            return new DateTime(d.Year, d.Month, 1);
                        }
                    case "InterimDateStructure":
                        {
                            // parameter: yyyyMMdd + 2-digit interim; row: yyyy-MM-dd/interim
                            DateTime date;
                            int interim;
                            if (fromRow)
                            {
                                var parts = s.Split('/');
                                date = ParseDate(parts[0]);
                                interim = parts.Length > 1 ? int.Parse(parts[1], Inv) : 0;
                            }
                            else
                            {
                                if (s.Length != 10) throw new FormatException();
                                date = DateTime.ParseExact(s.Substring(0, 8), "yyyyMMdd", Inv);
                                interim = int.Parse(s.Substring(8, 2), NumberStyles.None, Inv);
                            }
                            return date.Ticks / TimeSpan.TicksPerDay * 100 + interim;
                        }
                    default:
                        throw new ParamError($"Parameter {p.Name}: type {p.Type} cannot be filtered");
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                if (fromRow) throw new InvalidOperationException($"data.xml: field {p.Field} value \"{s}\" is not a {p.LocalType}");
                throw new ParamError($"Parameter {p.Name}: \"{s}\" is not a valid {p.LocalType} value");
            }
        }

        static DateTime ParseDate(string s) => DateTime.ParseExact(s, "yyyy-MM-dd", Inv, DateTimeStyles.None);

        static readonly string[] DateTimeFormats =
        {
            "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz", "yyyy-MM-dd'T'HH:mm:sszzz", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'",
            "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd",
        };

        /// <summary>xs:dateTime (or a date); the clock time as written is compared, an offset is not applied.</summary>
        static DateTime ParseDateTime(string s) =>
            DateTimeOffset.ParseExact(s, DateTimeFormats, Inv, DateTimeStyles.AssumeUniversal).DateTime;
    }
}
