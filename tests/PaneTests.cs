/*
 * Tests the report parameters task pane reached through the ribbon. The first test inserts
 * Invoices with STATUS 3, opens the pane and reads its values from the private filterclone. It
 * then edits STATUS there, checks the table's tag already holds the edit, refreshes through the
 * first mnuRefresh item, and checks the new row count and that the pane hides. The second test
 * toggles the pane with btnPanel. On a newly added sheet without a table, it expects the
 * ActivePageDoesntContainReport message while the pane stays hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Tools;
using RestExcelAddIn.RESTWadl;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn.Tests
{
    /// <summary>The ribbon's Panel button and the report parameters pane.</summary>
    public class PaneTests
    {
        [Fact]
        public void PaneShowsTheSavedValuesAndAnEditIsUsedByTheNextRefresh()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Assert.True(await Host.Insert("Invoices", host.Sheet, f => f["STATUS"].Value = "3"));
                    CustomTaskPane pane = host.AddIn.CustomTaskPanes.Single();
                    var props = (PropsUserControl)pane.Control;

                    host.Ribbon.btnPanel.PerformClick();
                    await Ui.Until(() => pane.Visible && props.Enabled && Ui.Field<WadlFilter>(props, "filterclone") != null);
                    WadlFilter shown = Ui.Field<WadlFilter>(props, "filterclone");
                    Assert.Equal("3", shown["STATUS"].Value);
                    // A date range is held as two dates joined by a semicolon.
                    Assert.Equal("2024-01-01;2024-12-31", shown["DATE"].Value);

                    shown["STATUS"].Value = "1"; // as picking "Draft" in the pane's list does
                    var tag = (RestExcelTag)Globals.Factory.GetVstoObject(host.Sheet.ListObjects[1]).Tag;
                    // The edit in the pane reaches the tag's query with no further action, so the
                    // next refresh uses it.
                    Assert.Equal("1", tag.reportQueryList.Params.Single(p => p.Name == "STATUS").Value);
                    Assert.Equal("-1", tag.reportQueryList.Params.Single(p => p.Name == "limit").Value);

                    // PerformItemsLoading fills the dynamic menu, so that Items[0] exists before
                    // it is clicked.
                    host.Ribbon.mnuRefresh.PerformItemsLoading();
                    ((Microsoft.Office.Tools.Ribbon.RibbonButton)host.Ribbon.mnuRefresh.Items[0]).PerformClick(); // hides the pane
                    // Seven rows are the header plus six rows for STATUS 1.
                    await Ui.Until(() => host.Sheet.ListObjects[1].Range.Rows.Count == 7 && host.Ribbon.mnuRefresh.Enabled);
                    Assert.False(pane.Visible);
                });
        }

        [Fact]
        public void PanelTogglesThePaneAndOnASheetWithoutReportSaysSo()
        {
            var messages = new List<string>();
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Assert.True(await Host.Insert("Stock", host.Sheet));
                    CustomTaskPane pane = host.AddIn.CustomTaskPanes.Single();
                    host.Ribbon.btnPanel.PerformClick();
                    await Ui.Until(() => pane.Visible && pane.Control.Enabled);
                    host.Ribbon.btnPanel.PerformClick();
                    Assert.False(pane.Visible);

                    // Worksheets.Add makes the new sheet active, so the next Panel click targets a
                    // sheet with no report.
                    Excel.Worksheet empty = host.Book.Worksheets.Add();
                    host.Ribbon.btnPanel.PerformClick();
                    await Ui.Until(() => messages.Count == 1);
                    Assert.Equal(Strings.ActivePageDoesntContainReport, messages[0]);
                    Assert.False(pane.Visible);
                }, form =>
                {
                    if (Ui.MessageText(form) is string text)
                        messages.Add(text);
                    Ui.Dismiss(form);
                });
        }
    }
}
