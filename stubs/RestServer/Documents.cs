// Stand-in for the REST server the add-in talks to: builds the XML documents it answers with
// (table documents, WADL, XSD) from the data set's column and parameter definitions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RestServer
{
    /// <summary>Looks up the title of /rest/{obj}/{id}; null when there is none.</summary>
    delegate string TitleOf(string obj, string id);

    static class Documents
    {
        public const string XS = "http://www.w3.org/2001/XMLSchema";
        public const string XSI = "http://www.w3.org/2001/XMLSchema-instance";
        public const string WADL = "http://wadl.dev.java.net/2009/02";

        public static string ObjNamespace(string obj) => "urn:rest-stand-in:" + obj;
        public static string XsdHref(string obj) => $"/rest/{obj}/{obj}.xsd";
        public static string WadlHref(string obj) => $"/rest/{obj}/{obj}.wadl";
        public static string ViewHref(string obj, int pk) => $"/rest/{obj}/view/{pk}";

        public static string Serialize(XDocument doc)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, IndentChars = " " };
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, settings))
                    doc.Save(writer);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static XDocument Error(string errorClass, string message) =>
            new XDocument(ErrorElement(errorClass, message));

        public static XElement ErrorElement(string errorClass, string message) =>
            new XElement("error", new XElement("class", errorClass), new XElement("message", message));

        // ---- table documents (report list, views, lookups) ----

        static XElement ColumnElement(Column c)
        {
            var e = new XElement("column",
                new XElement("name", c.Name),
                new XElement("description", c.Description));
            if (!string.IsNullOrEmpty(c.Prefix)) e.Add(new XElement("prefix", c.Prefix));
            e.Add(new XElement("width", c.Width));
            if (!string.IsNullOrEmpty(c.Format)) e.Add(new XElement("format", c.Format));
            e.Add(new XElement("type", c.Type));
            if (!string.IsNullOrEmpty(c.ColumnType)) e.Add(new XElement("columntype", c.ColumnType));
            if (!string.IsNullOrEmpty(c.Unit)) e.Add(new XElement("unit", c.Unit));
            return e;
        }

        static object ValueContent(Column c, string value, Dictionary<string, string> row, bool titles, TitleOf titleOf)
        {
            if (c.IsForeignKey)
            {
                var parts = new List<XElement> { new XElement("href", $"/rest/{c.Ref}/{value}") };
                string title = titles ? titleOf(c.Ref, value) : null;
                if (title != null) parts.Add(new XElement("title", title));
                return parts;
            }
            if (c.IsInterimDate) // stored as yyyy-MM-dd/interim
            {
                var parts = value.Split('/');
                return new[] { new XElement("date", parts[0]), new XElement("interim", parts.Length > 1 ? parts[1] : "0") };
            }
            if (c.IsViewLink) // the report list: value is the view id, row["obj"] its object
            {
                string obj = row["obj"];
                return new[]
                {
                    new XElement("value", value),
                    new XElement("view", new XElement("href", ViewHref(obj, int.Parse(value)))),
                    new XElement("wadl", new XElement("href", WadlHref(obj))),
                };
            }
            return value;
        }

        /// <summary>One &lt;row&gt;: column A.B.C is written as nested elements A/B/C; empty values are left out.</summary>
        static XElement RowElement(List<Column> cols, Dictionary<string, string> row, bool titles, TitleOf titleOf)
        {
            var rowEl = new XElement("row");
            foreach (var c in cols)
            {
                if (!row.TryGetValue(c.Field, out var value) || value.Length == 0) continue;
                var names = c.Name.Split('.');
                XElement parent = rowEl;
                for (int i = 0; i < names.Length - 1; i++)
                {
                    var child = parent.Element(names[i]);
                    if (child == null) parent.Add(child = new XElement(names[i]));
                    parent = child;
                }
                parent.Add(new XElement(names[names.Length - 1], ValueContent(c, value, row, titles, titleOf)));
            }
            return rowEl;
        }

        /// <summary>
        /// The table document: resource/title, description, collection (namespaces and schemaLocation declared
        /// on it) / metadata (columns, page) and the rows, or an in-stream error element instead of the rows.
        /// </summary>
        public static XDocument Table(string obj, string title, string description, List<Column> cols,
            List<Dictionary<string, string>> rows, bool limited, bool titles, TitleOf titleOf, XElement error = null)
        {
            XNamespace xsi = XSI;
            string ns = ObjNamespace(obj);
            var metadata = new XElement("metadata",
                cols.Select(ColumnElement),
                new XElement("page",
                    new XElement("count", rows.Count),
                    new XElement("limited", limited ? "true" : "false")));
            var collection = new XElement("collection",
                new XAttribute(XNamespace.Xmlns + "xs", XS),
                new XAttribute(XNamespace.Xmlns + "xsi", XSI),
                new XAttribute(XNamespace.Xmlns + "p", ns),
                new XAttribute(xsi + "schemaLocation", ns + " " + XsdHref(obj)),
                metadata);
            if (error != null)
                collection.Add(error);
            else
                collection.Add(rows.Select(r => RowElement(cols, r, titles, titleOf)));
            return new XDocument(new XElement("resource",
                new XElement("title", title),
                new XElement("description", description),
                collection));
        }

        // ---- XSD ----

        /// <summary>The schema of an object: its named simple types and the complex value structures its columns use.</summary>
        public static XDocument Xsd(string obj, IEnumerable<Column> cols, DataSet data)
        {
            XNamespace xs = XS;
            string ns = ObjNamespace(obj);
            var schema = new XElement(xs + "schema",
                new XAttribute(XNamespace.Xmlns + "xs", XS),
                new XAttribute(XNamespace.Xmlns + "p", ns),
                new XAttribute("targetNamespace", ns),
                new XAttribute("elementFormDefault", "unqualified"));

            XElement Seq(params XElement[] elements) => new XElement(xs + "sequence", elements);
            XElement Elem(string name, string type, bool optional = false) =>
                new XElement(xs + "element", new XAttribute("name", name), new XAttribute("type", type),
                    optional ? new XAttribute("minOccurs", "0") : null);
            XElement HrefHolder(string name) =>
                new XElement(xs + "element", new XAttribute("name", name),
                    new XElement(xs + "complexType", Seq(Elem("href", "xs:string"))));

            foreach (var c in cols.Where(c => !c.Type.StartsWith("xs:")).GroupBy(c => c.LocalType).Select(g => g.First()))
            {
                string local = c.LocalType;
                if (c.IsForeignKey)
                    schema.Add(new XElement(xs + "complexType", new XAttribute("name", local),
                        Seq(Elem("href", "xs:string"), Elem("title", "xs:string", true))));
                else if (c.IsInterimDate)
                    schema.Add(new XElement(xs + "complexType", new XAttribute("name", local),
                        Seq(Elem("date", "xs:date"), Elem("interim", "xs:int"))));
                else if (c.IsViewLink)
                    schema.Add(new XElement(xs + "complexType", new XAttribute("name", local),
                        Seq(Elem("value", "xs:int"), HrefHolder("view"), HrefHolder("wadl"))));
                else
                {
                    var t = data.TypeOf(c.Type);
                    var restriction = new XElement(xs + "restriction", new XAttribute("base", t.Base));
                    if (t.MaxLength != null)
                        restriction.Add(new XElement(xs + "maxLength", new XAttribute("value", t.MaxLength)));
                    foreach (var en in t.Enums)
                        restriction.Add(new XElement(xs + "enumeration", new XAttribute("value", en.Key),
                            new XElement(xs + "annotation", new XElement(xs + "documentation", en.Value))));
                    schema.Add(new XElement(xs + "simpleType", new XAttribute("name", t.Name), restriction));
                }
            }
            return new XDocument(schema);
        }

        // ---- WADL ----

        /// <summary>
        /// application/resources/resource[@path=Obj]/resource[@path='view']/resource[@path=PK_SKATI]/method/request/param...
        /// </summary>
        public static XDocument Wadl(string obj, IEnumerable<View> views, bool titles, TitleOf titleOf, DataSet data)
        {
            XNamespace w = WADL;
            var viewRes = new XElement(w + "resource", new XAttribute("path", "view"));
            foreach (var v in views)
                viewRes.Add(new XElement(w + "resource", new XAttribute("path", v.Pk),
                    new XElement(w + "method", new XAttribute("name", "GET"), new XAttribute("id", "view" + v.Pk),
                        new XElement(w + "request", v.Params.Select(p => ParamElement(w, p, titles, titleOf, data))))));
            return new XDocument(new XElement(w + "application",
                new XAttribute(XNamespace.Xmlns + "xs", XS),
                new XAttribute(XNamespace.Xmlns + "p", ObjNamespace(obj)),
                new XElement(w + "resources", new XAttribute("base", "/rest/"),
                    new XElement(w + "resource", new XAttribute("path", obj), viewRes))));
        }

        static XElement Doc(XNamespace w, string title) =>
            new XElement(w + "doc", new XAttribute(XNamespace.Xml + "lang", "en"), new XAttribute("title", title));

        static XElement ParamElement(XNamespace w, Param p, bool titles, TitleOf titleOf, DataSet data)
        {
            var e = new XElement(w + "param",
                new XAttribute("name", p.Name),
                new XAttribute("style", "query"),
                new XAttribute("type", p.Type),
                new XAttribute("required", p.Required ? "true" : "false"),
                new XAttribute("operator", p.Operator));
            if (p.Group.Length > 0) e.Add(new XAttribute("group", p.Group));
            if (p.Lookup != null) e.Add(new XAttribute("lookup", p.Lookup));
            if (p.Tips != null) e.Add(new XAttribute("tips", p.Tips));
            e.Add(Doc(w, p.Title));

            if (p.Options != null)
            {
                if (p.EmptyOption != null)
                    e.Add(new XElement(w + "option", new XAttribute("value", ""), Doc(w, p.EmptyOption)));
                foreach (var en in data.Types[p.Options].Enums)
                    e.Add(new XElement(w + "option", new XAttribute("value", en.Key), Doc(w, en.Value)));
            }

            foreach (var d in p.Defaults)
            {
                if (p.LocalType.EndsWith("ForeignKeyStructure"))
                {
                    string id = (string)d.Attribute("id");
                    var def = new XElement(w + "default", new XElement(w + "href", $"/rest/{p.LookupObj}/{id}"));
                    string title = titles && (string)d.Attribute("title") == "true" ? titleOf(p.LookupObj, id) : null;
                    if (title != null) def.Add(new XElement(w + "title", title));
                    e.Add(def);
                }
                else if (p.LocalType == "InterimDateStructure")
                    e.Add(new XElement(w + "default",
                        new XElement(w + "date", (string)d.Attribute("date")),
                        new XElement(w + "interim", (string)d.Attribute("interim"))));
                else
                    e.Add(new XElement(w + "default", d.Value));
            }
            return e;
        }
    }
}
