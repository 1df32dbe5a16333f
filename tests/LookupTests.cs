/*
 * Lookup prepares the PARTNER parameter of "Partner invoices" step by step. It gets the report
 * link, loads the WADL filters through a RestClient, builds the property table, loads titles, and
 * then shows LookupForm modally. The second lambda acts on the LookupForm once its grid has rows
 * and the form is enabled, asserting six rows before calling choose. After the dialog closes,
 * check inspects the parameter. Key calls the form's private KeyDown handler by reflection.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using RestExcelAddIn.RESTWadl;
using Xunit;

namespace RestExcelAddIn.Tests
{
    /// <summary>The lookup dialog of a foreign-key parameter.</summary>
    public class LookupTests
    {
        /// <summary>Opens the lookup of the "Partner invoices" report's PARTNER parameter (default: partner 3)
        /// and lets choose act on the loaded grid.</summary>
        private static void Lookup(System.Action<Form, DataGridView> choose, System.Action<WadlFilterParam> check)
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    RESTParsers.JalvodexLink link = await Host.Report("Partner invoices");
                    var client = new RESTConn.RestClient(link.orgPk);
                    WadlFilter filter = (await client.GetFiltersFromWadl(link.wadlQuery))[link.sk_reg_id_view.id];
                    // The property table is built on a TabControl that is never shown, with a
                    // change handler that does nothing. Titles are loaded only after this step.
                    new TabControl().GeneratePropsTable(filter, (s, e) => { });
                    await client.GetTitlesAsync(filter);
                    WadlFilterParam partner = filter["PARTNER"];
                    new LookupForm(link.orgPk, partner).ShowDialog();
                    check(partner);
                }, async form =>
                {
                    // Other forms are left alone, without being dismissed.
                    if (!(form is LookupForm))
                        return;
                    DataGridView grid = Ui.Find<DataGridView>(form, "grdLookup");
                    await Ui.Until(() => grid.Rows.Count > 0 && form.Enabled);
                    Assert.Equal(6, grid.Rows.Count);
                    choose(form, grid);
                });
        }

        /// <summary>
        /// GetMethod returns null if the handler is renamed, and Invoke then throws
        /// NullReferenceException. The grid is passed as the sender.
        /// </summary>
        private static void Key(Form form, DataGridView grid, Keys key) =>
            form.GetType().GetMethod("grdLookup_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { grid, new KeyEventArgs(key) });

        [Fact]
        public void OkSetsTheChosenRowsKeyAndTitle()
        {
            Lookup((form, grid) =>
            {
                // DataGridView refuses a hidden cell as CurrentCell, so the first visible cell of
                // the fifth row is used. That row is partner 5.
                grid.CurrentCell = grid.Rows[4].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
                Ui.Field<ToolStripButton>(form, "btnOk").PerformClick();
            }, partner =>
            {
                Assert.Equal("5", partner.Value);
                Assert.Equal("/rest/Partner/5", partner.LookupHref.HRef);
                Assert.Equal("Vilnius Trade UAB", partner.LookupHref.Title);
            });
        }

        /// <summary>
        /// Each lookup starts its own server. Return on the first row picks key 1. Escape leaves
        /// the default, 3, with its title.
        /// </summary>
        [Fact]
        public void EnterChoosesTheCurrentRowAndEscapeLeavesTheValue()
        {
            Lookup((form, grid) =>
            {
                grid.CurrentCell = grid.Rows[0].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
                Key(form, grid, Keys.Return);
            }, partner => Assert.Equal("1", partner.Value));
            Lookup((form, grid) =>
            {
                grid.CurrentCell = grid.Rows[0].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
                Key(form, grid, Keys.Escape);
            }, partner =>
            {
                Assert.Equal("3", partner.Value);
                Assert.Equal("Nordic Paper AS", partner.LookupHref.Title);
            });
        }
    }
}
