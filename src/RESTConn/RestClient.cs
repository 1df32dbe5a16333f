/*
 * Groups multi-request REST operations on top of RestConn and RestTaskFactory. The static methods
 * handle the organization, login and password-change dialogs, a per-organization cache of lookup
 * titles, and XSD loading. An instance binds one organization pk, optional success and failure
 * callbacks, a progress delegate and a cancellation source, which its table, sheet, filter and
 * report methods pass to every task they create. The table and sheet methods first run
 * PreloadTableXsd, which fetches one row to learn the schema locations and then loads the XSD
 * files through ReadXsd. Only after that do they request the full data with the resulting
 * namespaces.
 */
using Microsoft.Office.Interop.Excel;
using RestExcelAddIn.RESTParsers;
using RestExcelAddIn.RESTWadl;
using RestExcelAddIn.RESTXsd;
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using static RestExcelAddIn.RESTWadl.RestWadl;
using static RestExcelAddIn.RESTXsd.RestXsd;

namespace RestExcelAddIn.RESTConn
{
    /// <summary>This class provides higher level access to REST server resourses. 
    /// Its methods group together related actions usually represented by several 
    /// elementary HTTP request-response pairs.</summary>
    /// 
    public class RestClient
    {
        /// <summary>
        /// Assigned to the MaxRows of the data task in the FillExcelSheet overloads, capping the
        /// rows written to a sheet.
        /// </summary>
        public const int MAX_ROWS = 1048000;

        /// <summary>
        /// Organization pk that every instance method uses for its requests and cache lookups.
        /// </summary>
        protected int orgPk;

        /// <summary>
        /// Multicast delegate: ExecuteWithStatus temporarily adds the status window's handler to
        /// it.
        /// </summary>
        protected ProgressEvent progress;
        protected RestTaskAction success;
        protected RestTaskAction failure;
        /// <summary>
        /// May be null. PreloadTableXsd then gives ReadXsd a fresh source so that one always
        /// exists.
        /// </summary>
        protected CancellationTokenSource cts;
        protected ConnStatusWin csw;

        /// <summary>
        /// Returns an empty string when there is no response or no /version node.
        /// </summary>
        public static async Task<String> GetAgentVersionAsync(RestConn conn, ProgressEvent progress = null)
        {
            var xmlRoot = await conn.HttpGetAsync("/rest/global/agentVersion", null, progress);
            if (xmlRoot != null)
            {
                var versionNode = xmlRoot.SelectSingleNode("/version");
                if (versionNode != null)
                    return versionNode.InnerText;
            }

            return "";
        }

        // returns current org pk and name
        public static async Task<KeyValuePair<int, string>> GetCurrentOrganizationAsync(RestConn conn, CancellationToken ct, ProgressEvent progress = null)
        {
            var watch = new LogWatch();

            string pk_firma = null;
            string nosauk = null;

            var state = new HttpGetRequestState("/rest/user/organization/current", progress);
            state.streamProc = (Stream pstream, HttpWebRequestState pstate) =>
            {
                // A ContentLength of zero means no body, so the parse is skipped and the pk check
                // below throws. An unknown length (-1) is still parsed.
                if (pstate.response.ContentLength != 0)
                {
                    var node = XDocument.Load(pstream).Element("results");
                    pk_firma = node?.Element("PK_FIRMA")?.Value;
                    nosauk = node?.Element("NOSAUK")?.Value;
                }
            };

            await conn.PerformAsync(state, ct);

            // Fails unless PK_FIRMA parses as an int and NOSAUK was present.
            if (!int.TryParse(pk_firma, out int orgPk) || nosauk == null)
                throw new ERestException("Can't get current organization");

            watch.Log($"\"{state.queryStr}\",orgPk={conn.orgPk}");
            return new KeyValuePair<int, string>(orgPk, nosauk);
        }

        public static async Task SetOrganizationAsync(RestConn conn, int orgPk, CancellationToken ct)
        {
            var watch = new LogWatch();

            var url = $"/rest/user/organization/change";
            var data = $"<resource><PK_FIRMA>{orgPk}</PK_FIRMA></resource>";

            var state = new HttpPostRequestState(url, data);
            // conn.orgPk is set before the request, so it holds the new pk even if PerformAsync
            // throws.
            conn.orgPk = orgPk;
            await conn.PerformAsync(state, ct);

            watch.Log($"\"{state.queryStr}\",orgPk={conn.orgPk}");
        }

        public static async Task<KeyValuePair<int, string>> GetDefaultOrganizationAsync(RestConn conn, CancellationToken ct)
        {
            var watch = new LogWatch();

            string pk_firma = null;
            string nosauk = null;

            var state = new HttpGetRequestState($"/rest/user/organization");
            state.streamProc = (Stream pstream, HttpWebRequestState pstate) =>
            {
                if (pstate.response.ContentLength != 0)
                {
                    var collection = XDocument.Load(pstream).Element("resource")?.Element("results")?.Element("collection");
                    // A missing collection yields an empty sequence. The first row whose
                    // IS_DEFAULT is exactly "true" wins; if no row matches, the check below
                    // throws.
                    foreach (var node in collection?.Elements("row") ?? Enumerable.Empty<XElement>())
                    {
                        if ("true".Equals(node.Element("IS_DEFAULT")?.Value))
                        {
                            pk_firma = node?.Element("PK_FIRMA")?.Value;
                            nosauk = node?.Element("NOSAUK")?.Value;
                            break;
                        }
                    }
                }
            };

            await conn.PerformAsync(state, ct);
            if (!int.TryParse(pk_firma, out int orgPk) || nosauk == null)
                throw new ERestException("Can't get default organization");

            watch.Log($"\"{state.queryStr}\",orgPk={conn.orgPk}");
            return new KeyValuePair<int, string>(orgPk, nosauk);
        }

        /// <summary>
        /// Returns true when the user cancels, which DoAuthorize treats as giving up. On OK, it
        /// stores the entered user and password in Config.
        /// </summary>
        private static bool DoLoginForm(int counter, string errorMsg)
        {
            var loginForm = new LoginForm(Config.User, counter, errorMsg);
            if (loginForm.ShowDialog() == DialogResult.OK)
            {
                Config.User = loginForm.User;
                Config.Password = loginForm.Password;
            }
            else // User press Cancel
                return true;
            return false;
        }


        /// <summary>
        /// The opposite convention to DoLoginForm: returns true on OK with the entered passwords,
        /// and false on Cancel with both set to "".
        /// </summary>
        private static bool DoPasswordChangeForm
            (List<RESTPasswordRequirement> passwordRequirements, string errorMessage, out string oldPwd, out string newPwd)
        {
            oldPwd = newPwd = "";

            var changePasswordForm = new ChangePasswordForm(passwordRequirements, errorMessage);

            if (changePasswordForm.ShowDialog() == DialogResult.OK)
            {
                oldPwd = changePasswordForm.oldPwd;
                newPwd = changePasswordForm.newPwd;
            }
            else // User press Cancel
                return false;

            return true;
        }

        /// <summary>
        /// Shows the form until a change succeeds or the user cancels. EFTGUserError and
        /// EUnauthorized messages are passed to the next form, and any other exception propagates.
        /// On success, the new password replaces Config.Password.
        /// </summary>
        public static async Task<bool> DoChangePassword(RestConn conn, List<RESTPasswordRequirement>
            passwordRequirements, CancellationToken ct)
        {
            string pwdOld, pwdNew = "", message = "";

            while (DoPasswordChangeForm(passwordRequirements, message, out pwdOld, out pwdNew))
            {
                try
                {
                    await conn.TryChangePassword(pwdOld, pwdNew, ct);
                    Config.Password = pwdNew;
                    return true;
                }
                catch (EFTGUserError changeErr)
                {
                    message = changeErr.Message;
                }
                catch (EUnauthorized authErr)
                {
                    message = authErr.Message;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return false;
        }

        /// <summary>Authorize and get default organization</summary>
        public static async Task<bool> DoAuthorize(int count, string msg)
        {
            // Dictionary is used in order to track users which have made reentrance
            // Also it escapes from making next attempt after user chooses new user
            var failures = new Dictionary<string, int> { { Config.User, count } };

            // Repeats until a password is set and a default organization pk is known. When a
            // password is already present, the login form is skipped and InitPool is tried
            // directly.
            while (string.IsNullOrWhiteSpace(Config.Password) || RestConn.DefaultOrgPk == 0)
            {
                try
                {
                    // failures[Config.User] always exists here: it is seeded for the starting user
                    // and filled by the EUnauthorized handler for any user who then fails.
                    if (string.IsNullOrWhiteSpace(Config.Password) &&
                        DoLoginForm(failures[Config.User], msg))
                    {
                        Config.Password = null;
                        return false;
                    }

                    await RestConn.InitPool();
                }
                catch (ERestPwdChangeRequired epwd)
                {
                    SimpleLog.Log(epwd.GetType().Name + ": " + epwd.Message);

                    if (await RestConn.ProcessPasswordChange())
                    {
                        // After a successful change the pool is cleared, so the next pass
                        // reconnects with the new password. The server message is shown on the
                        // next login form.
                        RestConn.ClearPool();
                        msg = epwd.Message;
                    }
                    else
                    {
                        Config.Password = null;
                        return false;
                    }
                }
                catch (EUnauthorized authErr)
                {
                    SimpleLog.Log(authErr.GetType().Name + ": " + authErr.Message);
                    // Clearing the password makes the next pass show the login form with the
                    // raised failure count. A user entered in that form starts at 1.
                    Config.Password = null;
                    RestConn.ClearPool();

                    if (failures.ContainsKey(Config.User))
                        failures[Config.User]++;
                    else
                        failures.Add(Config.User, 1);

                    msg = authErr.Message;
                }
                catch (EConnectFailure err)
                {
                    SimpleLog.Log(err.GetType().Name + ": " + err.Message);
                    Config.Password = null;
                    RestConn.ClearPool();

                    MessageBox.Show(err.Message);
                    return false;
                }
                catch (Exception err)
                {
                    SimpleLog.Log(err);
                    MessageBox.Show(err.Message);
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Clears each organization's dictionary before the outer one, emptying the cache for all
        /// organizations.
        /// </summary>
        public static void ClearTitlesCache()
        {
            foreach (var orgEntry in titlesbyorgs)
                orgEntry.Value.Clear();

            titlesbyorgs.Clear();
        }

        private class TitlesDict: Dictionary<string, string>
        {

        }
        private class TitlesByOrgs: Dictionary<int, TitlesDict>
        {

        }

        /// <summary>
        /// Static title cache keyed first by organization pk, then by query string. All RestClient
        /// instances share it.
        /// </summary>
        private static TitlesByOrgs titlesbyorgs = new TitlesByOrgs();

        /// <summary>
        /// Returns the cached title or null. titledict is never null on return, because a missing
        /// organization entry is created on first lookup.
        /// </summary>
        private static string TryGetCachedTitle(int orgPk, string queryStr, out TitlesDict titledict)
        {
            string title = null;
            if (!titlesbyorgs.TryGetValue(orgPk, out titledict))
            {
                titledict = new TitlesDict();
                titlesbyorgs.Add(orgPk, titledict);
            } else
                titledict.TryGetValue(queryStr, out title);

            return title;
        }

        /// <summary>
        /// Does nothing when the cached title already equals title. Otherwise the Remove makes the
        /// Add succeed whether or not the key existed.
        /// </summary>
        public static void UpdateCachedTitle(int orgPk, string queryStr, string title)
        {
            TitlesDict titleDict;
            if (String.Equals(TryGetCachedTitle(orgPk, queryStr, out titleDict), title))
                return;

            titleDict.Remove(queryStr);

            titleDict.Add(queryStr, title);
        }

        /// <summary>
        /// Queues one title request. The parser stores the parsed title in titledict and passes it
        /// to settitle. The failure callback passes "(pk)" instead, built from the pk in queryStr,
        /// and leaves the cache unchanged, so a later call asks again.
        /// </summary>
        private static void AddTitleTask(int orgPk, string queryStr, RestTaskFactory factory,
            TitlesDict titledict, OnSetLookupTitle settitle, ProgressEvent progressEvent)
        {
            string title = null;
            var parser = new SimpleParser((stream, state) =>
            {
                if (state.response.ContentLength == 0)
                {
                    SimpleLog.Error("Can't get title " + queryStr + ", ContentLength == 0");
                }

                var xml = XDocument.Load(stream);
                title = xml.Element("resource")?.Element("title")?.Value;
                if (title == null)
                {
                    SimpleLog.Error("Can't get title " + queryStr + ", content invalid");
                }

                titledict[queryStr] = title;

                settitle(title);
            });

            factory.AddTask(orgPk, queryStr, parser, null, () =>
            {
                settitle($"({JalvodexPkHRef.ExtractPk(queryStr)})");
            }, progressEvent);
        }

        /// <summary>
        /// On a cache miss, runs a single request whose callback fills title through the closure. A
        /// failed request yields the "(pk)" form from AddTitleTask.
        /// </summary>
        public static async Task<string> GetTitleAsync(int orgPk, string queryStr, ProgressEvent progressEvent = null)
        {
            var title = TryGetCachedTitle(orgPk, queryStr, out TitlesDict titleDict);
            if (title == null)
            {
                var factory = new RestTaskFactory();

                AddTitleTask(orgPk, queryStr, factory, titleDict, t => title = t, progressEvent);
                await factory.ExecIndependentRequests();
            }
            return title;
        }

        public async Task GetTitlesAsync(List<LookupParam> paramlist)
        {
            // put parameters with identical TitleQueryStr into one group
            var paramsByTitleQuery = (from p in paramlist
                                      group p by p.LookupTitleQuery).Select(grp => grp.ToList()).ToList();

            var factory = new RestTaskFactory();
            paramsByTitleQuery.ForEach(grp =>
            {
                var param = grp[0];
                // Only the first member decides whether the group is skipped.
                if (!param.HasLookupTitleQuery || param.HasLookupTitle)
                    return;

                OnSetLookupTitle setTitle = t =>
                {
                    grp.ForEach(p => p.LookupTitle = t);
                };

                var queryStr = param.LookupTitleQuery;
                string title = TryGetCachedTitle(orgPk, queryStr,out TitlesDict titleDict);
                // Cached titles are applied immediately. Misses are queued and all run together
                // below.
                if (title != null)
                {
                    setTitle(title);
                }
                else
                {

                    AddTitleTask(orgPk, queryStr, factory, titleDict, setTitle, progress);
                }

            });

            await factory.ExecIndependentRequests();
        }

        /// <summary>
        /// Narrows the list to parameters that have a title query but no title yet, and returns
        /// without any request when none remain.
        /// </summary>
        public async Task GetTitlesAsync(QueryWithParams query)
        {
            var list = query.FindAll(p => p.HasLookupTitleQuery && !p.HasLookupTitle);
            if (list.Count == 0)
                return;

            await GetTitlesAsync(list.ConvertAll(p => p as LookupParam));
        }

        public async Task GetTitlesAsync(WadlFilter filter)
        {
            // Same as the overload above, but also limited to visible filter parameters.
            var list = filter.FindAll(p => p.Visible && p.HasLookupTitleQuery && !p.HasLookupTitle);
            if (list.Count == 0)
                return;

            await GetTitlesAsync(list.ConvertAll(p => p as LookupParam));
        }

        public RestClient(int orgPk, RestTaskAction success, RestTaskAction failure, ProgressEvent progress, CancellationTokenSource cts)
        {
            this.orgPk = orgPk;
            this.success = success;
            this.failure = failure;
            this.progress = progress;
            this.cts = cts;
        }

        public RestClient(int orgPk, ProgressEvent progress) :
            this(orgPk, null, null, progress, null)
        {
        }

        public RestClient(int orgPk = 0) :
            this(orgPk, null, null, null, null)
        {
        }

        /// <summary>
        /// Nested calls reuse the open status window and just run func. The outermost call creates
        /// the window, feeds it progress events, and in finally detaches the handler and clears
        /// csw, so a later call opens a new window.
        /// </summary>
        public async Task<T> ExecuteWithStatus<T>(Func<Task<T>> func)
        {
            if (csw != null)
            {
                return await func();
            }
            {
                csw = new ConnStatusWin();
                try
                {
                    progress += new ProgressEvent(csw.DoProgressEvent);
                    return await csw.ExecuteWithStatus(func);
                } finally
                {
                    progress -= csw.DoProgressEvent;
                    csw = null;                    
                }
            }
        }

        public async Task<WadlFilters> GetFiltersFromWadl(string queryStr)
        {

            // append title=true to query
            var q = new QueryWithParams(queryStr);
            // The cache key is the query after title=true is forced. For example,
            // "/rest/x?title=false" and "/rest/x" both become "/rest/x?title=true".
            q.AddOrReplace("title", "true");
            queryStr = q.ToString();

            if (!wadlorgs.TryGetValue(orgPk, out WadlFiles files))
            {
                files = new WadlFiles();
                wadlorgs.Add(orgPk, files);
            }

            if (!files.TryGetValue(queryStr, out WadlFilters filters))
            {
                filters = new WadlFilters();
                var factory = new RestTaskFactory();
                factory.AddTask(orgPk, queryStr, filters, progress);

                // Only successful loads are cached. On failure, null is returned and the next call
                // tries again.
                if (await factory.ExecRequests(cts))
                    files.Add(queryStr, filters);
                else
                    filters = null;
            }

            return filters;
        }


        /// <summary>
        /// Unlike FillExcelSheet, this loads no XSD first, sets no row limit and uses no
        /// cancellation source.
        /// </summary>
        public static async Task<bool> FillExcelSheetOld(int orgPk, QueryWithParams query, Microsoft.Office.Interop.Excel.Range topleft, int reportPk, string reportName, ProgressEvent progressEvent)
        {
            var factory = new RestTaskFactory();

            var sheetTag = new RestExcelTag(orgPk, reportPk, reportName, query);
            var sheet = new RESTParsers.JalvodexWorksheet(topleft, sheetTag);
            factory.AddTask(orgPk, query.ToString(), sheet, progressEvent);

            return await factory.ExecRequests();
        }

        public static async Task<JalvodexTable> FillTableOld(int orgPk, String queryStr, ProgressEvent progressEvent)
        {
            var factory = new RestTaskFactory();

            var table = new RESTParsers.JalvodexTable();
            factory.AddTask(orgPk, queryStr, table, progressEvent);

            return await factory.ExecRequests() ? table : null;
        }

        public async Task<RestExcelAddIn.RESTXsd.XsdNamespaces> PreloadTableXsd(QueryWithParams query)
        {
            // Works on a clone so the caller's query is untouched. For example,
            // "?a=1&limit=500&title=true" becomes "?a=1&limit=1": limit is replaced and moved to
            // the end, then title is dropped.
            string qstr = query.Clone()
                    .AddOrReplace("limit", "1")
                    .Remove("title")
                    .ToString();

            var factory = new RestTaskFactory();
            var metadataParser = new JalvodexTableMetadata();
            factory.AddTask(orgPk, qstr, metadataParser, progress);

            // When the metadata request fails, ReadXsd is skipped and the parser's namespaces are
            // returned as they are. A failed XSD read returns null, which the callers treat as
            // failure.
            if (await factory.ExecRequests(cts))
            {
                if (!await ReadXsd(orgPk, metadataParser.xsdLocations, progress, cts ?? new CancellationTokenSource()))
                    return null;
            }

            return metadataParser.namespaces;
        }

        public async Task<bool> FillExcelSheet(QueryWithParams query,
            Microsoft.Office.Interop.Excel.Range topleft, int reportPk, string reportName)
        {
            var schemas = await PreloadTableXsd(query);
            if (schemas == null)
                return false;

            var factory = new RestTaskFactory();

            var sheetTag = new RestExcelTag(orgPk, reportPk, reportName,  query);
            var sheet = new RESTParsers.JalvodexWorksheet(topleft, sheetTag, schemas);
            // MaxRows is set on the returned task before the requests start.
            factory.AddTask(orgPk, query.ToString(), sheet, progress).MaxRows = MAX_ROWS;

            return await factory.ExecRequests(cts);
        }

        public async Task<bool> FillExcelSheet(RestExcelTag tag,
            Microsoft.Office.Interop.Excel.Range topleft)
        {
            var query = tag.reportQueryList;
            var schemas = await PreloadTableXsd(query);
            if (schemas == null)
                return false;

            var factory = new RestTaskFactory();

            var sheet = new RESTParsers.JalvodexWorksheet(topleft, tag, schemas);
            // The only overload that passes the instance's success and failure callbacks to the
            // data task.
            factory.AddTask(orgPk, query.ToString(), sheet, success, failure, progress).MaxRows = MAX_ROWS;

            return await factory.ExecRequests(cts);
        }


        public async Task<JalvodexTable> FillTable(string queryStr)
        {
            // The string is URL-decoded while parsing, and ToString encodes it again for the
            // request.
            return await FillTable(new QueryWithParams(queryStr, true));
        }

        public async Task<JalvodexTable> FillTable(QueryWithParams query)
        {
            var schemas = await PreloadTableXsd(query);
            if (schemas == null)
                return null;

            var factory = new RestTaskFactory();

            var table = new RESTParsers.JalvodexTable(schemas);
            factory.AddTask(orgPk, query.ToString(), table, progress);

            return await factory.ExecRequests(cts) ? table : null;
        }

        public async Task<bool> GetReports(AddLinkDelegate addLink)
        {
            string qstr = "/rest/TsarREXSkati/query?columns=SK_PK_FIRMA,FRM_NOSAUK,SK_REG_ID,SK_NOSAUK";
            var factory = new RestTaskFactory();
            var rxReports = new JalvodexReports(addLink);
            // Runs with organization pk 0 rather than the instance's orgPk.
            factory.AddTask(0, qstr, rxReports, progress);

            return await factory.ExecRequests(cts);
        }


        /// <summary>
        /// Uses the static per-organization XSD cache and the shared RestXsd.factory, so concurrent
        /// callers that need the same schema await one running task instead of downloading it
        /// twice. Returns true when nothing needs loading.
        /// </summary>
        static public async Task<bool> ReadXsd(int orgPk, XsdLocations schemaLocations, ProgressEvent progressEvent,
            CancellationTokenSource cts)
        {
            if (!xsdorgs.TryGetValue(orgPk, out XsdFiles files))
            {
                files = new XsdFiles();
                xsdorgs.Add(orgPk, files);
            }

            var success = true;
            var tasks = new List<Task>();
            var factory = RestXsd.factory;

            foreach (var element in schemaLocations)
            {
                string queryStr = element.Value;
                if (files.Count <= 0 ||
                    !files.TryGetValue(queryStr, out XsdTypes types))
                {
                    // A task already in the shared factory for this organization and query is
                    // reused.
                    RestTask rtask = factory.Find(rt => rt.IsEqual(orgPk, queryStr));
                    if (rtask == null)
                    {
                        var newtypes = new XsdTypes();
                        var xsdParser = new XsdParser(element.Key, newtypes);
                        // The callbacks read rtask through the closure, so they act on the task
                        // this call assigns. On success, the parsed types are cached first. Both
                        // paths remove the task, so a later miss starts a new download.
                        rtask = factory.AddTask(orgPk, queryStr, xsdParser, new RestTaskAction(() =>
                        {
                            files.Add(queryStr, newtypes);
                            factory.Remove(rtask);
                        }), new RestTaskAction(() =>
                        {
                            factory.Remove(rtask);
                        }), progressEvent);

                        rtask.RunningTask = rtask.ExecConn(cts);
                    }

                    tasks.Add(rtask.RunningTask);
                }
            }

            if (tasks.Count > 0)
            {
                // Waits for all collected tasks, both the new ones and those reused from other
                // callers, and reports their combined result.
                success = await RestTaskFactory.ExecXsdTasks(tasks, cts);
            }

            return success;
        }

    }
}
