// Stand-in for the REST server the add-in talks to: the data set model, read from data.xml.
// Organisations, users (passwords kept in memory for the run), password rules, simple XSD types,
// tables (data rows per organisation and object) and report views (columns and WADL parameters).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace RestServer
{
    class Org
    {
        public int Pk;
        public string Name;
    }

    class User
    {
        public string Login;
        public string Password;
        public List<int> Orgs;
        public int DefaultOrg;
        public bool MustChangePassword;
        public bool Blocked;
        public readonly List<string> History = new List<string>(); // earlier passwords, newest last
    }

    class Setting
    {
        public string Name;
        public bool Enabled;
        public string Value;
        public string Description;
        public int IntValue => int.TryParse(Value, out int v) ? v : 0;
        public string Text => Description.Replace("?", Value ?? "");
    }

    class SimpleTypeDef
    {
        public string Name;
        public string Base;      // xs:int, xs:string, ...
        public string MaxLength; // null when none
        public List<KeyValuePair<string, string>> Enums = new List<KeyValuePair<string, string>>(); // value -> label
    }

    class Column
    {
        public string Name;        // dotted path, e.g. INV.PARTNER
        public string Field;       // row attribute holding the value
        public string Type;        // qualified type name as written into metadata, e.g. xs:date, p:ForeignKeyStructure
        public string Description;
        public string Prefix;
        public int Width;
        public string Format;
        public string ColumnType;  // key | code | counter | null
        public string Unit;
        public string Ref;         // object a foreign key points to (/rest/{Ref}/{id})

        public string LocalType => Type.Substring(Type.IndexOf(':') + 1);
        public bool IsForeignKey => LocalType.EndsWith("ForeignKeyStructure");
        public bool IsInterimDate => LocalType == "InterimDateStructure";
        public bool IsViewLink => LocalType == "ViewLinkStructure";

        public Column Copy() => (Column)MemberwiseClone();
    }

    class Table
    {
        public string Obj;
        public int Org;
        public string Title;
        public string Description;
        public string KeyField;
        public string TitleField;
        public List<Column> Columns = new List<Column>();
        public List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();

        public Dictionary<string, string> FindRow(string key) =>
            Rows.FirstOrDefault(r => r.TryGetValue(KeyField, out var v) && v == key);
    }

    class Param
    {
        public string Name;
        public string Field;
        public string Type;        // xs:string, xs:integer, xs:double, xs:date, xs:dateTime, xs:gYearMonth, xs:boolean, p:ForeignKeyStructure, p:InterimDateStructure
        public int Operator;
        public bool Required;
        public string Group;
        public string Title;
        public string Tips;
        public string Lookup;      // lookup table query, for foreign keys
        public string Options;     // name of an enumerated simple type whose values become <option>s
        public string EmptyOption; // title of an extra option with an empty value (no filter)
        public List<XElement> Defaults = new List<XElement>(); // <default> elements of the data set

        public string LocalType => Type.Substring(Type.IndexOf(':') + 1);
        public string LookupObj => Lookup?.Split('/', '?')[2];
    }

    class View
    {
        public int Pk;             // PK_SKATI: also the view id in /rest/{Obj}/view/{Pk} and the WADL resource path
        public string Obj;
        public int Org;
        public string Name;
        public string Description;
        public Table Table;
        public List<Column> Columns = new List<Column>();
        public List<Param> Params = new List<Param>();
    }

    class DataSet
    {
        public string ServerVersion;
        public int DefaultLimit;
        public List<Setting> Security = new List<Setting>();
        public List<Org> Orgs = new List<Org>();
        public List<User> Users = new List<User>();
        public Dictionary<string, SimpleTypeDef> Types = new Dictionary<string, SimpleTypeDef>();
        public List<Table> Tables = new List<Table>();
        public List<View> Views = new List<View>();

        public Org FindOrg(int pk) => Orgs.FirstOrDefault(o => o.Pk == pk);
        public User FindUser(string login) => Users.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase));
        public Table FindTable(string obj, int org) => Tables.FirstOrDefault(t => t.Obj == obj && t.Org == org);
        public View FindView(int pk) => Views.FirstOrDefault(v => v.Pk == pk);

        public SimpleTypeDef TypeOf(string qualifiedName)
        {
            string local = qualifiedName.Substring(qualifiedName.IndexOf(':') + 1);
            return Types.TryGetValue(local, out var t) ? t : null;
        }

        public string Summary() =>
            $"{Orgs.Count} organisations, {Users.Count} users, {Tables.Count} tables, {Views.Count} report views";

        static string Attr(XElement e, string name, string def = null) => (string)e.Attribute(name) ?? def;

        static string Need(XElement e, string name) =>
            (string)e.Attribute(name) ?? throw new FormatException($"<{e.Name.LocalName}> without attribute {name}");

        static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);

        public static DataSet Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var ds = new DataSet
            {
                ServerVersion = Need(root, "serverVersion"),
                DefaultLimit = Int(Need(root, "defaultLimit")),
            };

            foreach (var e in root.Element("security").Elements("setting"))
                ds.Security.Add(new Setting
                {
                    Name = Need(e, "name"),
                    Enabled = Attr(e, "enabled") == "true",
                    Value = Attr(e, "value", ""),
                    Description = Need(e, "description"),
                });

            foreach (var e in root.Element("organisations").Elements("org"))
                ds.Orgs.Add(new Org { Pk = Int(Need(e, "pk")), Name = Need(e, "name") });

            foreach (var e in root.Element("users").Elements("user"))
                ds.Users.Add(new User
                {
                    Login = Need(e, "login"),
                    Password = Need(e, "password"),
                    Orgs = Need(e, "orgs").Split(',').Select(Int).ToList(),
                    DefaultOrg = Int(Need(e, "default")),
                    MustChangePassword = Attr(e, "mustChangePassword") == "true",
                    Blocked = Attr(e, "blocked") == "true",
                });

            foreach (var e in root.Element("types").Elements("simpleType"))
            {
                var t = new SimpleTypeDef { Name = Need(e, "name"), Base = Need(e, "base"), MaxLength = Attr(e, "maxLength") };
                foreach (var en in e.Elements("enum"))
                    t.Enums.Add(new KeyValuePair<string, string>(Need(en, "value"), Need(en, "label")));
                ds.Types.Add(t.Name, t);
            }

            foreach (var e in root.Elements("table"))
            {
                var t = new Table
                {
                    Obj = Need(e, "obj"),
                    Org = Int(Need(e, "org")),
                    Title = Need(e, "title"),
                    Description = Attr(e, "description", ""),
                    KeyField = Need(e, "key"),
                    TitleField = Need(e, "titleField"),
                };
                foreach (var c in e.Elements("column"))
                {
                    var col = new Column
                    {
                        Name = Need(c, "name"),
                        Field = Need(c, "field"),
                        Type = Need(c, "type"),
                        Description = Need(c, "description"),
                        Prefix = Attr(c, "prefix"),
                        Width = Int(Need(c, "width")),
                        Format = Attr(c, "format"),
                        ColumnType = Attr(c, "columntype"),
                        Unit = Attr(c, "unit"),
                        Ref = Attr(c, "ref"),
                    };
                    if (col.IsForeignKey && col.Ref == null)
                    {
                        if (col.ColumnType != "key") throw new FormatException($"{t.Obj}: foreign key column {col.Name} without ref");
                        col.Ref = t.Obj;
                    }
                    if (!col.Type.StartsWith("xs:") && !col.IsForeignKey && !col.IsInterimDate && ds.TypeOf(col.Type) == null)
                        throw new FormatException($"{t.Obj}: column {col.Name} has unknown type {col.Type}");
                    t.Columns.Add(col);
                }
                foreach (var r in e.Elements("row"))
                    t.Rows.Add(r.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));
                ds.Tables.Add(t);
            }

            foreach (var e in root.Elements("view"))
            {
                var v = new View
                {
                    Pk = Int(Need(e, "pk")),
                    Obj = Need(e, "obj"),
                    Org = Int(Need(e, "org")),
                    Name = Need(e, "name"),
                    Description = Attr(e, "description", ""),
                };
                v.Table = ds.FindTable(v.Obj, v.Org) ?? throw new FormatException($"view {v.Pk}: no table {v.Obj} in organisation {v.Org}");
                foreach (var c in e.Elements("col"))
                {
                    string field = Need(c, "field");
                    var col = v.Table.Columns.FirstOrDefault(x => x.Field == field)?.Copy()
                        ?? throw new FormatException($"view {v.Pk}: table {v.Obj} has no column for field {field}");
                    col.Description = Attr(c, "description", col.Description);
                    col.Prefix = Attr(c, "prefix", col.Prefix);
                    col.Format = Attr(c, "format", col.Format);
                    if (c.Attribute("width") != null) col.Width = Int(Attr(c, "width"));
                    v.Columns.Add(col);
                }
                foreach (var p in e.Elements("param"))
                {
                    var prm = new Param
                    {
                        Name = Need(p, "name"),
                        Field = Need(p, "field"),
                        Type = Need(p, "type"),
                        Operator = Int(Need(p, "operator")),
                        Required = Need(p, "required") == "true",
                        Group = Attr(p, "group", ""),
                        Title = Need(p, "title"),
                        Tips = Attr(p, "tips"),
                        Lookup = Attr(p, "lookup"),
                        Options = Attr(p, "options"),
                        EmptyOption = Attr(p, "emptyOption"),
                        Defaults = p.Elements("default").ToList(),
                    };
                    if (prm.Operator < 0 || prm.Operator > 7)
                        throw new FormatException($"view {v.Pk}: parameter {prm.Name} has operator {prm.Operator}, the stand-in filters with 0-7");
                    if (prm.LocalType.EndsWith("ForeignKeyStructure") && prm.Lookup == null)
                        throw new FormatException($"view {v.Pk}: foreign key parameter {prm.Name} without lookup");
                    if (prm.Options != null && !(ds.Types.TryGetValue(prm.Options, out var ot) && ot.Enums.Count > 0))
                        throw new FormatException($"view {v.Pk}: parameter {prm.Name} takes options from {prm.Options}, which is no enumerated type");
                    if (new[] { "limit", "title", "hierarchy", "columns" }.Contains(prm.Name))
                        throw new FormatException($"view {v.Pk}: parameter name {prm.Name} is reserved");
                    v.Params.Add(prm);
                }
                ds.Views.Add(v);
            }
            return ds;
        }
    }
}
