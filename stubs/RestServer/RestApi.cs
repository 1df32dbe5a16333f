// Stand-in for the REST server the add-in talks to: sign-in, sessions, the current organisation,
// password change, and the routing of /rest/... requests to answers computed from the data set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RestServer
{
    /// <summary>An error answered as &lt;error&gt;&lt;class/&gt;&lt;message/&gt;&lt;/error&gt; with an HTTP status.</summary>
    class RestError : Exception
    {
        public readonly int Status;
        public readonly string Class;

        public RestError(int status, string errorClass, string message) : base(message)
        {
            Status = status;
            Class = errorClass;
        }
    }

    class Session
    {
        public string Id;
        public User User;
        public int Org;
    }

    class RestApi
    {
        const string CookieName = "IDHTTPSESSIONID";

        readonly DataSet data;
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly object gate = new object();

        /// <summary>Columns of the report list (TsarREXSkati); its rows are made from the views a user may see.</summary>
        static readonly List<Column> ReportListColumns = new List<Column>
        {
            new Column { Name = "SK.PK_FIRMA", Field = "org", Type = "p:ForeignKeyStructure", Ref = "Firma", Description = "Organization", Width = 0 },
            new Column { Name = "SK.FRM.NOSAUK", Field = "orgname", Type = "xs:string", Description = "Organization name", Width = 30 },
            new Column { Name = "SK.PK_SKATI", Field = "pk", Type = "p:ForeignKeyStructure", Ref = "TsarREXSkati", Description = "Report", Width = 0, ColumnType = "key" },
            new Column { Name = "SK.REG_ID", Field = "pk", Type = "p:ViewLinkStructure", Description = "View", Width = 8 },
            new Column { Name = "SK.NOSAUK", Field = "name", Type = "xs:string", Description = "Report name", Width = 40, ColumnType = "code" },
        };

        public RestApi(DataSet data)
        {
            this.data = data;
        }

        public HttpResponse Handle(HttpRequest request)
        {
            HttpResponse response;
            Session session = null;
            string newCookie = null;
            lock (gate)
            {
                try
                {
                    response = Dispatch(request, ref session, ref newCookie);
                }
                catch (RestError e)
                {
                    response = new HttpResponse { Status = e.Status, Body = Documents.Serialize(Documents.Error(e.Class, e.Message)) };
                }
                catch (Exception e)
                {
                    Log.Line("internal error: " + e);
                    response = new HttpResponse { Status = 500, Body = Documents.Serialize(Documents.Error("ERestException", e.Message)) };
                }

                response.AddHeader("Content-Type", "application/xml; charset=UTF-8");
                var org = session == null ? null : data.FindOrg(session.Org);
                response.AddHeader("Organization", org == null ? "0,\"\"" : $"{org.Pk},\"{org.Name}\"");
                if (newCookie != null)
                    response.AddHeader("Set-Cookie", $"{CookieName}={newCookie}; Path=/; HttpOnly");
            }
            Log.Line($"{request.Method} {request.Target} {response.Status}" +
                     (session == null ? "" : $" [{session.User.Login}, org {session.Org}{(newCookie != null ? ", new session" : "")}]"));
            return response;
        }

        static HttpResponse Xml(XDocument doc) => new HttpResponse { Body = Documents.Serialize(doc) };

        static HttpResponse Empty() => new HttpResponse();

        static void Method(HttpRequest request, string method)
        {
            if (request.Method != method)
                throw new RestError(405, "ERestException", $"{request.Method} is not allowed on {request.Path}");
        }

        HttpResponse Dispatch(HttpRequest request, ref Session session, ref string newCookie)
        {
            string path = request.Path;
            int rest = path.IndexOf("/rest/", StringComparison.Ordinal);
            if (rest < 0) throw new RestError(404, "ERestException", $"No resource {path}");
            path = path.Substring(rest).TrimEnd('/');

            session = Authenticate(request, out newCookie);
            if (session.User.MustChangePassword && path != "/rest/system/security" && path != "/rest/user/changePassword")
                throw new RestError(403, "ERestPwdChangeRequired", $"The password of user {session.User.Login} has expired and must be changed");

            switch (path)
            {
                case "/rest/user/organization": Method(request, "GET"); return UserOrganizations(session);
                case "/rest/user/organization/current": Method(request, "GET"); return CurrentOrganization(session);
                case "/rest/user/organization/change": Method(request, "POST"); return ChangeOrganization(session, request);
                case "/rest/user/changePassword": Method(request, "POST"); return ChangePassword(session, request);
                case "/rest/global/agentVersion": Method(request, "GET"); return Xml(new XDocument(new XElement("version", data.ServerVersion)));
                case "/rest/system/security": Method(request, "GET"); return Security();
                case "/rest/TsarREXSkati/query": Method(request, "GET"); return ReportList(session, request);
            }

            var seg = path.Substring(1).Split('/'); // rest, Obj, ...
            Method(request, "GET");
            if (seg.Length == 3 && seg[2] == seg[1] + ".wadl") return Wadl(session, seg[1], request);
            if (seg.Length == 3 && seg[2] == seg[1] + ".xsd") return Xsd(session, seg[1]);
            if (seg.Length == 3 && seg[2] == "query") return Lookup(session, seg[1], request);
            if (seg.Length == 4 && seg[2] == "view") return ViewData(session, seg[1], seg[3], request);
            if (seg.Length == 3) return Title(session, seg[1], seg[2]);
            throw new RestError(404, "ERestException", $"No resource {path}");
        }

        // ---- sign-in and sessions ----

        Session Authenticate(HttpRequest request, out string newCookie)
        {
            newCookie = null;
            string cookie = (request.Header("Cookie") ?? "").Split(';').Select(c => c.Trim())
                .FirstOrDefault(c => c.StartsWith(CookieName + "="));
            if (cookie != null)
            {
                if (sessions.TryGetValue(cookie.Substring(CookieName.Length + 1), out var known)) return known;
                throw new RestError(401, "EUnauthorized", "Unknown or expired session, please sign in again");
            }

            string authorization = request.Header("Authorization");
            if (authorization == null) throw new RestError(401, "EUnauthorized", "Authorization required");
            string basic = BasicPart(authorization) ?? throw new RestError(401, "EUnauthorized", "Unsupported authorization scheme");
            string userPassword;
            try { userPassword = Encoding.UTF8.GetString(Convert.FromBase64String(basic)); }
            catch (FormatException) { throw new RestError(401, "EUnauthorized", "Malformed credentials"); }
            int colon = userPassword.IndexOf(':');
            if (colon < 0) throw new RestError(401, "EUnauthorized", "Malformed credentials");

            var user = data.FindUser(userPassword.Substring(0, colon));
            if (user == null || user.Password != userPassword.Substring(colon + 1))
                throw new RestError(401, "EWrongPasswordException", "Wrong user name or password");
            if (user.Blocked)
                throw new RestError(401, "EAccountBlockedException", $"The account {user.Login} is blocked");

            var session = new Session { Id = Guid.NewGuid().ToString("N"), User = user, Org = user.DefaultOrg };
            sessions.Add(session.Id, session);
            newCookie = session.Id;
            return session;
        }

        /// <summary>
        /// The Base64 part of "WebUser basic=B64, timestamp=..., ..." (each pair split at its FIRST '=',
        /// since Base64 may end in '='), of WebUser basic="B64", or of "Basic B64".
        /// </summary>
        static string BasicPart(string authorization)
        {
            if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return authorization.Substring(6).Trim();
            if (!authorization.StartsWith("WebUser ", StringComparison.OrdinalIgnoreCase))
                return null;
            foreach (var pair in authorization.Substring(8).Split(','))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && pair.Substring(0, eq).Trim().Equals("basic", StringComparison.OrdinalIgnoreCase))
                    return pair.Substring(eq + 1).Trim().Trim('"');
            }
            return null;
        }

        static XElement ParseBody(HttpRequest request)
        {
            try { return XDocument.Parse(request.Body).Root; }
            catch (XmlException e) { throw new RestError(400, "ERestException", "The request body is not XML: " + e.Message); }
        }

        // ---- E1-E6: organisations, version, password rules, password change ----

        HttpResponse UserOrganizations(Session session) =>
            Xml(new XDocument(new XElement("resource",
                new XElement("title", "Organizations"),
                new XElement("results", new XElement("collection",
                    session.User.Orgs.Select(pk => new XElement("row",
                        new XElement("PK_FIRMA", pk),
                        new XElement("NOSAUK", data.FindOrg(pk).Name),
                        new XElement("IS_DEFAULT", pk == session.User.DefaultOrg ? "true" : "false"))))))));

        HttpResponse CurrentOrganization(Session session) =>
            Xml(new XDocument(new XElement("results",
                new XElement("PK_FIRMA", session.Org),
                new XElement("NOSAUK", data.FindOrg(session.Org).Name))));

        HttpResponse ChangeOrganization(Session session, HttpRequest request)
        {
            string text = ParseBody(request).Element("PK_FIRMA")?.Value;
            if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int pk))
                throw new RestError(400, "ERestException", $"PK_FIRMA \"{text}\" is not an organization key");
            if (pk == 0) pk = session.User.DefaultOrg;
            if (!session.User.Orgs.Contains(pk))
                throw new RestError(400, "ERestException", $"Organization {pk} is not available to user {session.User.Login}");
            session.Org = pk;
            return Empty();
        }

        HttpResponse Security() =>
            Xml(new XDocument(new XElement("resource", new XElement("LoginSettings",
                data.Security.Select(s => new XElement("Setting",
                    new XElement("Name", s.Name),
                    new XElement("Enabled", s.Enabled ? "true" : "false"),
                    new XElement("Value", s.Value),
                    new XElement("Description", s.Description)))))));

        HttpResponse ChangePassword(Session session, HttpRequest request)
        {
            var body = ParseBody(request);
            string newPwd = body.Element("newPwd")?.Value ?? "";
            string oldPwd = body.Element("oldPwd")?.Value ?? "";
            var user = session.User;
            if (oldPwd != user.Password)
                throw new RestError(400, "EFTGUserError", "The old password is not correct");

            foreach (var rule in data.Security.Where(s => s.Enabled))
            {
                bool broken;
                switch (rule.Name)
                {
                    case "WD_LEN": broken = newPwd.Length < rule.IntValue; break;
                    case "WD_NUM": broken = newPwd.Count(char.IsDigit) < rule.IntValue; break;
                    case "WD_SPECSYM": broken = newPwd.Count(c => !char.IsLetterOrDigit(c)) < rule.IntValue; break;
                    case "WD_CASE": broken = !newPwd.Any(char.IsUpper) || !newPwd.Any(char.IsLower); break;
                    case "WD_LOGIN": broken = newPwd.IndexOf(user.Login, StringComparison.OrdinalIgnoreCase) >= 0; break;
                    case "WD_LAST":
                        broken = newPwd == user.Password ||
                                 user.History.Skip(Math.Max(0, user.History.Count - (rule.IntValue - 1))).Contains(newPwd);
                        break;
                    default: broken = false; break;
                }
                if (broken) throw new RestError(400, "EFTGUserError", rule.Text);
            }

            user.History.Add(user.Password);
            user.Password = newPwd;
            user.MustChangePassword = false;
            return Empty();
        }

        // ---- E7-E13: report list, WADL, XSD, view data, lookups, titles ----

        /// <summary>Title of /rest/{obj}/{id} as the session sees it, or null.</summary>
        string TitleOf(Session session, string obj, string id)
        {
            if (!int.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out int pk)) return null;
            if (obj == "Firma")
                return session.User.Orgs.Contains(pk) ? data.FindOrg(pk).Name : null;
            if (obj == "TsarREXSkati")
            {
                var view = data.FindView(pk);
                return view != null && session.User.Orgs.Contains(view.Org) ? view.Name : null;
            }
            var table = data.FindTable(obj, session.Org);
            var row = table?.FindRow(id);
            return row != null && row.TryGetValue(table.TitleField, out var title) ? title : null;
        }

        /// <summary>limit: absent = the default limit, -1 = all rows, n = at most n rows.</summary>
        int Limit(HttpRequest request)
        {
            string text = request.Param("limit", true);
            if (string.IsNullOrEmpty(text)) return data.DefaultLimit;
            if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int limit) || limit < -1)
                throw new ParamError($"limit \"{text}\" is not a row count (-1 = all rows)");
            return limit;
        }

        static bool Titles(HttpRequest request) => string.Equals(request.Param("title", true), "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>A table document of the rows, cut to the limit; a parameter error goes into the stream as &lt;error&gt;.</summary>
        HttpResponse TableAnswer(Session session, string obj, string title, string description, List<Column> cols,
            HttpRequest request, Func<List<Dictionary<string, string>>> rows)
        {
            TitleOf titleOf = (o, id) => TitleOf(session, o, id);
            try
            {
                int limit = Limit(request);
                var all = rows();
                var page = limit < 0 ? all : all.Take(limit).ToList();
                return Xml(Documents.Table(obj, title, description, cols, page, page.Count < all.Count, Titles(request), titleOf));
            }
            catch (ParamError e)
            {
                var none = new List<Dictionary<string, string>>();
                return Xml(Documents.Table(obj, title, description, cols, none, false, false, titleOf,
                    Documents.ErrorElement("EConvertError", e.Message)));
            }
        }

        HttpResponse ReportList(Session session, HttpRequest request) =>
            TableAnswer(session, "TsarREXSkati", "Reports", "Report views available to " + session.User.Login,
                ReportListColumns, request, () => data.Views
                    .Where(v => session.User.Orgs.Contains(v.Org))
                    .OrderBy(v => v.Org).ThenBy(v => v.Pk)
                    .Select(v => new Dictionary<string, string>
                    {
                        ["org"] = v.Org.ToString(CultureInfo.InvariantCulture),
                        ["orgname"] = data.FindOrg(v.Org).Name,
                        ["pk"] = v.Pk.ToString(CultureInfo.InvariantCulture),
                        ["obj"] = v.Obj,
                        ["name"] = v.Name,
                    }).ToList());

        HttpResponse Wadl(Session session, string obj, HttpRequest request)
        {
            var views = data.Views.Where(v => v.Obj == obj && v.Org == session.Org).ToList();
            if (views.Count == 0)
                throw new RestError(404, "ERestException", $"{obj} has no report views in organization {session.Org}");
            return Xml(Documents.Wadl(obj, views, Titles(request), (o, id) => TitleOf(session, o, id), data));
        }

        HttpResponse Xsd(Session session, string obj)
        {
            if (obj == "TsarREXSkati") return Xml(Documents.Xsd(obj, ReportListColumns, data));
            var table = data.FindTable(obj, session.Org)
                ?? throw new RestError(404, "ERestException", $"No schema {obj}.xsd in organization {session.Org}");
            return Xml(Documents.Xsd(obj, table.Columns, data));
        }

        HttpResponse ViewData(Session session, string obj, string id, HttpRequest request)
        {
            int.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out int pk);
            var view = data.FindView(pk);
            if (view == null || view.Obj != obj || view.Org != session.Org)
                throw new RestError(404, "ERestException", $"No report view {obj}/view/{id} in organization {session.Org}");
            return TableAnswer(session, obj, view.Name, view.Description, view.Columns, request, () => Filters.Apply(view, request));
        }

        HttpResponse Lookup(Session session, string obj, HttpRequest request)
        {
            var table = data.FindTable(obj, session.Org)
                ?? throw new RestError(404, "ERestException", $"No table {obj} in organization {session.Org}");
            return TableAnswer(session, obj, table.Title, table.Description, table.Columns, request, () => table.Rows);
        }

        HttpResponse Title(Session session, string obj, string id)
        {
            string title = TitleOf(session, obj, id)
                ?? throw new RestError(404, "ERestException", $"No resource /rest/{obj}/{id} in organization {session.Org}");
            return Xml(new XDocument(new XElement("resource", new XElement("title", title))));
        }
    }
}
