/*
 * Inserts reports through the add-in, changes the query stored in each table's RestExcelTag, and
 * checks that refresh all, the refresh menu and the IAddInUtilities macro object refill tables
 * from those stored queries. Table, DataRows and Tag read the single list object on a sheet, its
 * data row count and the tag attached to it. The tests change only the saved parameters and not
 * the filter controls, so a changed row count shows that the refresh used the tag. Completion is
 * awaited by polling with Ui.Until wherever a refresh is started without being awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn.Tests
{
    /// <summary>Refresh all, the refresh menu and the macro automation object, on tables the add-in inserted.</summary>
    public class RefreshTests
    {
        /// <summary>
        /// Single throws when a sheet holds no table or more than one, so these helpers expect one
        /// report per sheet.
        /// </summary>
        private static Excel.ListObject Table(Excel.Worksheet sheet) => sheet.ListObjects.Cast<Excel.ListObject>().Single();

        /// <summary>
        /// The header row is subtracted: a range of 7 rows means 6 data rows.
        /// </summary>
        private static int DataRows(Excel.Worksheet sheet) => Table(sheet).Range.Rows.Count - 1;

        /// <summary>
        /// The tag lives on the VSTO wrapper of the list object, not on the interop object.
        /// </summary>
        private static RestExcelTag Tag(Excel.Worksheet sheet) => (RestExcelTag)Globals.Factory.GetVstoObject(Table(sheet)).Tag;

        /// <summary>Paid invoices on the first sheet, stock of warehouse 1 on a second one.</summary>
        private static async Task<Excel.Worksheet[]> TwoReports(Host host)
        {
            Excel.Worksheet invoices = host.Sheet;
            // STATUS 3 is set through the filter callback of the insert; the Stock report keeps
            // its default filter values.
            Assert.True(await Host.Insert("Invoices", invoices, f => f["STATUS"].Value = "3"));
            Excel.Worksheet stock = host.Book.Worksheets.Add();
            Assert.True(await Host.Insert("Stock", stock));
            return new[] { invoices, stock };
        }

        [Fact]
        public void RefreshAllRefillsEveryTaggedTableFromItsSavedQuery()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Excel.Worksheet[] sheets = await TwoReports(host);
                    // Only the stored STATUS and WAREHOUSE values change, so the new row counts
                    // can only come from the saved queries.
                    Tag(sheets[0]).reportQueryList.Params.Single(p => p.Name == "STATUS").Value = "1";
                    Tag(sheets[1]).reportQueryList.Params.Single(p => p.Name == "WAREHOUSE").Value = "2";
                    // A value typed into the old table area must not survive the refill.
                    sheets[0].Range["B10"].Value2 = "edited";

                    // RefreshAll returns the number of tables it refreshed, here both.
                    Assert.Equal(2, await host.Ribbon.RefreshAll());
                    Assert.Equal(6, DataRows(sheets[0]));  // draft invoices
                    Assert.Equal(2, DataRows(sheets[1]));  // active items of warehouse 2 with 0..1000 in stock
                    Assert.Null(sheets[0].Range["B10"].Value2); // the old rows are gone
                    // Worksheets.Add made the stock sheet active, and refreshing both tables must
                    // not move the selection to another sheet.
                    Assert.Same(sheets[1], host.Sheet);       // the active sheet stays active
                });
        }

        [Fact]
        public void RefreshAllOnAWorkbookWithoutReportsSaysThereIsNothingToRefresh()
        {
            var messages = new List<string>();
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    host.Sheet.Range["A1"].Value2 = "no report here";
                    // The click reports through a message box, so the test waits until the answer
                    // callback has recorded exactly one text.
                    host.Ribbon.btnRefresh.PerformClick();
                    await Ui.Until(() => messages.Count == 1);
                    Assert.Equal(Strings.NothingToRefreshInDocument, messages[0]);
                }, form =>
                {
                    messages.Add(Ui.MessageText(form));
                    form.Close();
                });
        }

        [Fact]
        public void RefreshMenuListsTaggedTablesAndRefreshesTheOneClicked()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    RibbonMenu menu = host.Ribbon.mnuRefresh;
                    // PerformItemsLoading rebuilds the items. With no report in the workbook, the
                    // only item is a disabled placeholder.
                    menu.PerformItemsLoading();
                    RibbonControl none = menu.Items.Single();
                    Assert.Equal(Strings.NothingToRefresh, none.Label);
                    Assert.False(none.Enabled);

                    Excel.Worksheet[] sheets = await TwoReports(host);
                    menu.PerformItemsLoading();
                    // One item per tagged table.
                    Assert.Equal(new[] { "Invoices (Invoices)", "Stock (Stock)" }, menu.Items.Select(i => i.Label));
                    Tag(sheets[0]).reportQueryList.Params.Single(p => p.Name == "STATUS").Value = "1";
                    Tag(sheets[1]).reportQueryList.Params.Single(p => p.Name == "WAREHOUSE").Value = "2";

                    ((RibbonButton)menu.Items[0]).PerformClick();
                    // The click starts the refresh without awaiting it, so the test polls until
                    // the first table has 6 rows and the menu is enabled again.
                    await Ui.Until(() => DataRows(sheets[0]) == 6 && menu.Enabled);
                    Assert.Equal(4, DataRows(sheets[1]));    // the other table is left as it was
                    Assert.Same(sheets[0], host.Sheet);       // the refreshed table is selected
                    // Besides selecting the refreshed table's sheet, the refresh moves the active
                    // cell to A1, the table's top left.
                    Assert.Equal("$A$1", host.App.ActiveCell.Address);
                });
        }

        [Fact]
        public void MacroReadsAndSetsParametersAndRefreshesBySheetNameOrObject()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Excel.Worksheet[] sheets = await TwoReports(host);
                    IAddInUtilities macro = host.Macro;
                    // IsCompleted is true while no refresh is running.
                    Assert.True(macro.IsCompleted());
                    // A sheet can be given either by its name or as the worksheet object.
                    Assert.Equal("3", macro.GetParam("Invoices", "STATUS"));
                    Assert.True(macro.SetParam(sheets[0], "STATUS", "1"));
                    Assert.Equal("1", macro.GetParam(sheets[0], "STATUS"));

                    macro.RefreshList("Invoices"); // the progress window is modal: the call returns when done
                    await Ui.Until(macro.IsCompleted);
                    Assert.Equal(6, DataRows(sheets[0]));

                    // SetParam changes the stored values of both tables before a single RefreshAll
                    // refills them.
                    macro.SetParam("Invoices", "STATUS", "4");
                    macro.SetParam("Stock", "WAREHOUSE", "3");
                    macro.RefreshAll();
                    await Ui.Until(macro.IsCompleted);
                    Assert.Equal(4, DataRows(sheets[0]));    // cancelled invoices
                    Assert.Equal(3, DataRows(sheets[1]));    // active items of warehouse 3
                });
        }

        [Fact]
        public void MacroRejectsAMissingOrUnknownSheetAndAnswersUnknownParametersEmpty()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Assert.True(await Host.Insert("Invoices", host.Sheet));
                    IAddInUtilities macro = host.Macro;
                    // A null sheet throws ArgumentNullException. The lower-case name invoices and
                    // an argument of another type, such as 42, throw ArgumentException. All three
                    // name the workSheet parameter.
                    Assert.Equal("workSheet", Assert.Throws<ArgumentNullException>(() => macro.GetParam(null, "STATUS")).ParamName);
                    Assert.Equal("workSheet", Assert.Throws<ArgumentException>(() => macro.SetParam("invoices", "STATUS", "1")).ParamName);
                    Assert.Equal("workSheet", Assert.Throws<ArgumentException>(() => macro.RefreshList(42)).ParamName);
                    // Unknown parameters are not errors: GetParam gives null and SetParam gives
                    // false.
                    Assert.Null(macro.GetParam("Invoices", "NOSUCH"));
                    Assert.False(macro.SetParam("Invoices", "NOSUCH", "1"));
                    Excel.Worksheet empty = host.Book.Worksheets.Add();
                    // A sheet without a table gives null for any parameter, and RefreshList on it
                    // starts nothing, so IsCompleted stays true.
                    Assert.Null(macro.GetParam(empty, "STATUS"));
                    macro.RefreshList(empty);                    // no table: nothing started
                    Assert.True(macro.IsCompleted());
                });
        }
    }
}
