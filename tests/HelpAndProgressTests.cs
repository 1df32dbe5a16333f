/*
 * Covers saving a report table's tag and reading it back, and how the progress window handles
 * cancelled and failing work. The tag test inserts a report, writes its RestExcelTag to a
 * temporary file with Save, reads it with RestExcelTag.Load and compares fields and query. The two
 * progress tests run work through ConnStatusWin.ExecuteWithStatus and check that the exception
 * reaches the caller and the window ends disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RestExcelAddIn.RESTConn;
using Xunit;

namespace RestExcelAddIn.Tests
{
    public class HelpAndProgressTests
    {
        /// <summary>Shift+Help saves each table's tag as JSON; the saved tag reads back with its query rebuilt.</summary>
        [Fact]
        public void SavedReportTagReadsBackWithItsQuery()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Assert.True(await Host.Insert("Partner invoices", host.Sheet));
                    // The tag is kept on the VSTO wrapper of the sheet's first table, not on the
                    // interop ListObject.
                    var tag = (RestExcelTag)Globals.Factory.GetVstoObject(host.Sheet.ListObjects[1]).Tag;
                    // GetTempFileName creates an empty file, which Save then fills. The file is
                    // deleted before the assertions run.
                    string path = Path.GetTempFileName();
                    tag.Save(path);
                    RestExcelTag loaded = RestExcelTag.Load(path);
                    File.Delete(path);

                    // Comparing arrays checks id, organisation key 1, report key 102 and name in
                    // one assertion.
                    Assert.Equal(new object[] { tag.id, 1, 102, "Partner invoices" }, new object[] { loaded.id, loaded.orgPk, loaded.reportPk, loaded.reportName });
                    Assert.Equal("/rest/Invoice/view/102", loaded.reportQueryList.Path);
                    // Equal ToString output shows the whole query, path and parameters, survived
                    // the round trip.
                    Assert.Equal(tag.reportQueryList.ToString(), loaded.reportQueryList.ToString());
                    Assert.Equal("3", loaded.reportQueryList.Params.Single(p => p.Name == "PARTNER").Value);
                });
        }

        /// <summary>Stop in the progress window cancels the requests it tracks and closes it.</summary>
        [Fact]
        public void StopCancelsTheRunningRequests()
        {
            Ui.Run(async () =>
            {
                var window = new ConnStatusWin();
                // The request carries its own CancellationTokenSource, which Stop is expected to
                // cancel.
                var request = new HttpGetRequestState("/rest/Invoice/view/101") { cts = new CancellationTokenSource() };
                await Assert.ThrowsAsync<TaskCanceledException>(() => window.ExecuteWithStatus<bool>(async () =>
                {
                    window.DoProgressEvent(ProgressState.Start, request);
                    // A one-minute delay tied to the token can only end early through
                    // cancellation, and it then throws TaskCanceledException.
                    await Task.Delay(TimeSpan.FromMinutes(1), request.cts.Token);
                    return true;
                }));
                Assert.True(request.cts.IsCancellationRequested);
                Assert.True(window.IsDisposed);
            }, form =>
            {
                // The progress window is the only form expected here. Its Stop button is clicked
                // as soon as it appears.
                Assert.IsType<ConnStatusWin>(form);
                Ui.Find<Button>(form, "btnStop").PerformClick();
            });
        }

        /// <summary>Work that fails still closes the progress window, and its error reaches the caller.</summary>
        [Fact]
        public void FailedWorkClosesTheWindow()
        {
            Ui.Run(async () =>
            {
                var window = new ConnStatusWin();
                // The work fails after half a second, while the window is showing.
                await Assert.ThrowsAsync<InvalidOperationException>(() => window.ExecuteWithStatus<bool>(async () =>
                {
                    await Task.Delay(500);
                    throw new InvalidOperationException("no data");
                }));
                Assert.True(window.IsDisposed);
            }, seconds: 20);
        }
    }
}
