// Test support: the REST server stand-in started on a free loopback port, the add-in loaded into a
// fresh host the way ExcelHost loads it, and a UI thread whose message loop hands each dialog that
// opens to the test, which answers it as a user would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTWadl;
using RestExcelAddIn.RESTXsd;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestExcelAddIn.Tests
{
    /// <summary>RestServer.exe of stubs/RestServer, run with mono on a free port; its request log is kept.</summary>
    public sealed class RestServerProcess : IDisposable
    {
        private readonly Process process;
        private readonly List<string> log = new List<string>();

        public RestServerProcess()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/RestServer/bin/Debug/RestServer.exe"));
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port}") { UseShellExecute = false, RedirectStandardOutput = true });
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
            {
            }
            Assert.NotNull(line);
            new Thread(() =>
            {
                while ((line = process.StandardOutput.ReadLine()) != null)
                    lock (log)
                        log.Add(line);
            }) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>The request lines logged so far ("GET /rest/... 200 ...").</summary>
        public string[] Requests
        {
            get
            {
                lock (log)
                    return log.ToArray();
            }
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>The host's Excel application with the add-in loaded by ExcelHost's own LoadAddIn.</summary>
    public sealed class Host
    {
        public Excel.Application App;
        public ThisAddIn AddIn;
        public HorizonRibbon Ribbon;

        public Excel.Workbook Book => App.ActiveWorkbook;
        public Excel.Worksheet Sheet => (Excel.Worksheet)App.ActiveSheet;

        /// <summary>Points Config at the server as the given user (no password: the sign-in dialog asks) and
        /// forgets connections and caches of earlier tests. Call on the UI thread.</summary>
        public static Host Load(RestServerProcess server, string user = "anna", string password = "Anna2024")
        {
            Config.Host = "localhost";
            Config.Port = server.Port;
            Config.User = user;
            Config.Password = password;
            Config.SchemeHttps = false;
            Config.ProxyHost = "";
            Config.ProxyPort = 0;
            RestConn.ClearPool();
            RestConn.DefaultOrgPk = 0;
            RestXsd.ClearXsdCache();
            RestWadl.ClearWadlCache();
            RestClient.ClearTitlesCache();
            var app = new Excel.Application();
            app.Workbooks.Add();
            ThisAddIn addIn = ExcelHost.Program.LoadAddIn(app, out RibbonBase[] ribbons);
            return new Host { App = app, AddIn = addIn, Ribbon = (HorizonRibbon)ribbons[0] };
        }

        public IAddInUtilities Macro => (IAddInUtilities)App.COMAddIns.Item(ExcelHost.Program.AddInProgId).Object;

        /// <summary>The link of a report of the server's list, by name.</summary>
        public static async Task<RESTParsers.JalvodexLink> Report(string name)
        {
            var links = new List<RESTParsers.JalvodexLink>();
            Assert.True(await new RestClient(0).GetReports(links.Add));
            return links.Single(l => l.reportName == name);
        }

        /// <summary>Fills a report into sheet at A1 the way FromRestForm does: its WADL filter with values
        /// changed by setValues, hierarchy=false, all rows, titles.</summary>
        public static async Task<bool> Insert(string reportName, Excel.Worksheet sheet, Action<WadlFilter> setValues = null)
        {
            RESTParsers.JalvodexLink link = await Report(reportName);
            var client = new RestClient(link.orgPk);
            WadlFilters filters = await client.GetFiltersFromWadl(link.wadlQuery);
            Assert.True(filters.TryGetValue(link.sk_reg_id_view.id, out WadlFilter filter));
            new TabControl().GeneratePropsTable(filter, (s, e) => { }); // the controls hold the values
            setValues?.Invoke(filter);
            var query = new QueryWithParams(link.viewQuery, false).Add(filter).Add("hierarchy", "false").Add("limit", "-1").Add("title", "true");
            if (!await client.FillExcelSheet(query, sheet.Range["A1"], link.reportPk, link.sk_nosauk))
                return false;
            Helpers.WorksheetExtensionMethods.Rename(sheet, link.sk_nosauk, null);
            return true;
        }
    }

    public static class Ui
    {
        private static SynchronizationContext context;
        private static Action<Form> answer;
        private static readonly HashSet<Form> seen = new HashSet<Form>();

        /// <summary>The one UI thread of the tests (STA, WinForms message loop), started on first use.</summary>
        private static SynchronizationContext Context()
        {
            if (context != null)
                return context;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                context = SynchronizationContext.Current;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // Each answer runs after the tick, so that a dialog it opens is answered in turn.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToArray())
                        form.BeginInvoke((Action)(() => (answer ?? Dismiss)(form)));
                };
                timer.Start();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!ready.Wait(TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("The UI thread did not start (no display?)");
            return context;
        }

        /// <summary>Runs test on the UI thread. Each form that becomes visible meanwhile is passed to
        /// answerForm once (the dialogs the code opens while the test awaits); forms left open are closed.</summary>
        public static void Run(Func<Task> test, Action<Form> answerForm = null, int seconds = 90)
        {
            var done = new TaskCompletionSource<bool>();
            Context().Post(async _ =>
            {
                seen.Clear();
                answer = form =>
                {
                    try
                    {
                        (answerForm ?? Dismiss)(form);
                    }
                    catch (Exception ex)
                    {
                        done.TrySetException(ex);
                        form.Close();
                    }
                };
                try
                {
                    await test();
                    done.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    done.TrySetException(ex);
                }
                finally
                {
                    answer = null;
                    CloseAll();
                }
            }, null);
            if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(seconds)))
            {
                Context().Post(_ => CloseAll(), null);
                throw new TimeoutException("The test's UI did not finish");
            }
            if (done.Task.Exception != null)
                ExceptionDispatchInfo.Capture(done.Task.Exception.InnerException).Throw();
        }

        private static void CloseAll()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                form.Close();
        }

        /// <summary>Leaves the progress window alone (it closes itself) and closes any other dialog.</summary>
        public static void Dismiss(Form form)
        {
            if (!(form is ConnStatusWin))
                form.Close();
        }

        /// <summary>Answers form once more after the message loop has run again (a dialog that stays open).</summary>
        public static void AnswerAgain(Form form) => context.Post(_ => answer?.Invoke(form), null);

        /// <summary>The message of a MessageBox, or null when form is none.</summary>
        public static string MessageText(Form form) =>
            form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) as string;

        /// <summary>A control of a form by its designer name.</summary>
        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>Waits, pumping messages, until done is true.</summary>
        public static async Task Until(Func<bool> done, int seconds = 30)
        {
            for (var watch = Stopwatch.StartNew(); !done(); await Task.Delay(50))
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("condition not met");
        }
    }
}
