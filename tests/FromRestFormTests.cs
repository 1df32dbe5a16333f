/*
 * Drives the From REST dialog through its controls and private fields, as a user would.
 * OpenWithReport shows the form, selects a report node in its tree and returns once the form has a
 * filter and is enabled again, and Insert clicks the grid-refresh button, which these tests use to
 * insert the chosen report into the sheet. Each test starts a RestServerProcess and loads the host
 * against it. A second lambda inspects the forms it is given: it answers the new-report prompt, or
 * records message texts, and dismisses the rest.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RestExcelAddIn.Helpers;
using RestExcelAddIn.RESTWadl;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn.Tests
{
    /// <summary>The From REST dialog driven as a user drives it: pick a report, insert it.</summary>
    public class FromRestFormTests
    {
        /// <summary>
        /// The node search sits inside the first condition because the report must be in the tree
        /// before it can be selected. The second condition requires both the private filter field
        /// and an enabled form, so callers only touch parameters or insert once selecting the
        /// report has finished.
        /// </summary>
        private static async Task<FromRestForm> OpenWithReport(string reportName)
        {
            var form = new FromRestForm();
            form.Show();
            TreeView tree = Ui.Find<TreeView>(form, "tvwReports");
            await Ui.Until(() => FindNode(tree.Nodes, reportName) != null);
            tree.SelectedNode = FindNode(tree.Nodes, reportName);
            await Ui.Until(() => Ui.Field<WadlFilter>(form, "filter") != null && form.Enabled);
            return form;
        }

        /// <summary>
        /// Depth-first search by node text. Each node maps to itself if its text matches, or else
        /// to the result of searching its children, and the first non-null result wins. Select is
        /// lazy, so the search stops at the first hit. The result is null when nothing matches,
        /// including for an empty collection.
        /// </summary>
        private static TreeNode FindNode(TreeNodeCollection nodes, string text) =>
            nodes.Cast<TreeNode>().Select(n => n.Text == text ? n : FindNode(n.Nodes, text)).FirstOrDefault(n => n != null);

        private static void Insert(FromRestForm form) => Ui.Field<ToolStripButton>(form, "btnRefreshGrid").PerformClick();

        /// <summary>
        /// Runs once per answer to the new-report prompt. The first insert fills the empty sheet.
        /// The second meets a sheet that already holds a table, and the handler closes the
        /// NewReportForm with the chosen result.
        /// </summary>
        [Theory]
        [InlineData(DialogResult.OK)]
        [InlineData(DialogResult.Ignore)]
        [InlineData(DialogResult.Cancel)]
        public void InsertOverSheetWithDataOffersNewSheetReplaceOrCancel(DialogResult choice)
        {
            // The second insert must make this count exactly 1. That also shows the first insert,
            // on an empty sheet, asked nothing, because an earlier prompt would have made the
            // count 2.
            var asked = new List<string>();
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    FromRestForm form = await OpenWithReport("Stock");
                    Insert(form);
                    // The first insert counts as finished when the sheet holds one table and the
                    // form is enabled again.
                    await Ui.Until(() => host.Sheet.ListObjects.Count == 1 && form.Enabled);
                    Excel.Worksheet first = host.Sheet;
                    Assert.Equal("Stock", first.Name);
                    Assert.Equal(5, first.ListObjects[1].Range.Rows.Count); // header + 4 active items of warehouse 1

                    Insert(form);
                    await Ui.Until(() => asked.Count == 1 && form.Enabled);
                    // Answering the prompt does not mean the sheet changes are done, so a fixed
                    // half-second pause comes before the workbook's sheets are read.
                    await Task.Delay(500);
                    Excel.Worksheet[] sheets = host.Book.Worksheets.Cast<Excel.Worksheet>().ToArray();
                    switch (choice)
                    {
                        case DialogResult.OK: // a new sheet takes the report, the first one stays
                            Assert.Equal(2, sheets.Length);
                            // The new sheet comes first in Worksheets order and gets a (1) suffix,
                            // since the name Stock is already taken.
                            Assert.Equal(new[] { "Stock(1)", "Stock" }, sheets.Select(s => s.Name));
                            Assert.All(sheets, s => Assert.Equal(1, s.ListObjects.Count));
                            break;
                        case DialogResult.Ignore: // the sheet is replaced by a new one of the same name
                            // host.Sheet now refers to the replacement, so the single remaining
                            // sheet is not the original worksheet object.
                            Assert.Same(host.Sheet, sheets.Single());
                            Assert.NotSame(first, sheets.Single());
                            Assert.Equal("Stock", sheets.Single().Name);
                            Assert.Equal(1, sheets.Single().ListObjects.Count);
                            break;
                        // Cancel: the original sheet object stays as the only one and keeps its
                        // single table.
                        default:
                            Assert.Same(first, sheets.Single());
                            Assert.Equal(1, first.ListObjects.Count);
                            break;
                    }
                    form.Close();
                }, dialog =>
                {
                    if (dialog is NewReportForm)
                    {
                        asked.Add(dialog.Text);
                        // Setting DialogResult on a modal form closes it and hands that result
                        // back to the code that showed it.
                        dialog.DialogResult = choice;
                    }
                    else
                        Ui.Dismiss(dialog);
                });
        }

        /// <summary>
        /// Gives PARTNER of the Invoices report a lookup link and a value by hand, then clicks its
        /// restore button. With no default to return to, the parameter ends empty and without a
        /// lookup title query.
        /// </summary>
        [Fact]
        public void RestoringALookupWithoutDefaultClearsIt()
        {
            // Flattens the control tree depth-first, each control followed by all of its
            // descendants, because the restore button sits inside nested layout panels.
            IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    FromRestForm form = await OpenWithReport("Invoices");
                    WadlFilterParam partner = Ui.Field<WadlFilter>(form, "filter")["PARTNER"];
                    partner.LookupHref = new RESTXsd.XsdHref("/rest/Partner/5");
                    partner.Value = "5";
                    // The restore button is the one tagged with this parameter and placed in
                    // column 3 of its TableLayoutPanel. The && stops the cast from running on
                    // untagged buttons. Single throws if no button or several buttons match.
                    Button restore = All(form).OfType<Button>().Single(b => b.Tag == partner && ((TableLayoutPanel)b.Parent).GetColumn(b) == 3);
                    restore.PerformClick();
                    Assert.True(partner.EmptyValue);
                    Assert.False(partner.HasLookupTitleQuery);
                    form.Close();
                });
        }

        /// <summary>
        /// Clears the required PARTNER parameter of "Partner invoices" and inserts. Exactly one
        /// message must appear, and the sheet must stay empty.
        /// </summary>
        [Fact]
        public void EmptyRequiredParameterGivesItsMessageAndInsertsNothing()
        {
            var messages = new List<string>();
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    FromRestForm form = await OpenWithReport("Partner invoices");
                    Ui.Field<WadlFilter>(form, "filter")["PARTNER"].Value = "";
                    Insert(form);
                    await Ui.Until(() => messages.Count == 1);
                    // The message is Strings.EmptyFilterParam followed by the parameter's title in
                    // quotes, "Partner", not its name PARTNER.
                    Assert.Equal(Strings.EmptyFilterParam + " \"Partner\"", messages[0]);
                    Assert.True(host.Sheet.IsEmpty());
                    form.Close();
                }, dialog =>
                {
                    // Text is recorded only when Ui.MessageText gives a string for the form. Every
                    // form is dismissed either way.
                    if (Ui.MessageText(dialog) is string text)
                        messages.Add(text);
                    Ui.Dismiss(dialog);
                });
        }
    }
}
