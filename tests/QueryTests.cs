/*
 * Tests QueryWithParams, which holds a report URL as a path plus an ordered list of named
 * parameters: how it splits, decodes and re-encodes a URL, how its parameters are edited, and how
 * it is filled from a WadlFilter's controls. The server-backed tests get a report's filter through
 * the Filter helper at the end of the file. That helper reads the WADL and generates the filter's
 * controls before any value is set, so the controls' Value properties hold the server's lexical
 * forms.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTWadl;
using Xunit;

namespace RestExcelAddIn.Tests
{
    /// <summary>How a report's query is built from its parameter controls, kept and split again.</summary>
    public class QueryTests
    {
        [Fact]
        public void QuerySplitsDecodesAndEncodesItsParameters()
        {
            // Decoding turns %3B into ; and + into a space, and ToString encodes them back to
            // exactly the same URL. The empty PARTNER= stays as a parameter with an empty value.
            var query = new QueryWithParams("/rest/Invoice/view/101?DATE=2024-01-01%3B2024-12-31&NO=INV+1&PARTNER=", true);
            Assert.Equal("/rest/Invoice/view/101", query.Path);
            Assert.Equal(new[] { "DATE=2024-01-01;2024-12-31", "NO=INV 1", "PARTNER=" }, query.Params.Select(p => p.Name + "=" + p.Value));
            Assert.Equal("/rest/Invoice/view/101?DATE=2024-01-01%3B2024-12-31&NO=INV+1&PARTNER=", query.ToString());
            // The WADL path is built from the object name as /rest/<object>/<object>.wadl; the
            // view part is not used.
            Assert.Equal("/rest/Invoice/Invoice.wadl", query.GetWadlPath());

            // Names are matched without regard to case: date replaces DATE and no removes NO. As
            // the next line shows, the replaced parameter moves to the end under its new spelling.
            // Each call returns the query, so the calls chain.
            query.AddOrReplace("date", "2024-02-01;").Remove("no").Add("limit", "-1");
            Assert.Equal("/rest/Invoice/view/101?PARTNER=&date=2024-02-01%3B&limit=-1", query.ToString());
            Assert.Equal(query.ToString(), query.Clone().ToString());

            // The implicit conversion from a string gives the same round trip as the constructor.
            QueryWithParams converted = "/rest/Invoice/view/101?DATE=2024-01-01%3B2024-12-31&NO=INV+1";   // a URL as it is sent
            Assert.Equal("/rest/Invoice/view/101?DATE=2024-01-01%3B2024-12-31&NO=INV+1", converted.ToString());
        }

        [Fact]
        public void ControlsGiveTheServersLexicalFormsAndARangeMayBeOpen()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    WadlFilter stock = await Filter("Stock");
                    stock["ACTIVE"].Value = "false";
                    stock["QTY"].Value = ";50";
                    // Adding the filter writes every one of its parameters in the filter's order:
                    // the empty ITEM and UPDATED, and WAREHOUSE=1, which the test never set. A
                    // leading ; in QTY leaves the lower end of the range open, and the ; is
                    // encoded.
                    string query = new QueryWithParams("/rest/Stock/view/103").Add(stock).ToString();
                    Assert.Equal("/rest/Stock/view/103?WAREHOUSE=1&ACTIVE=false&QTY=%3B50&ITEM=&UPDATED=", query);

                    WadlFilter invoices = await Filter("Invoices");
                    // A date followed by ; leaves the range open at its upper end.
                    invoices["DATE"].Value = "2024-12-01;";
                    var table = await new RestClient(1).FillTable(new QueryWithParams("/rest/Invoice/view/101").Add(invoices).Add("limit", "-1"));
                    Assert.Equal(3, table.Rows.Count); // the December invoices
                    // BOOKED carries a value the test never set, taken from the control in the
                    // server's lexical form. A QueryParam built from the control gets the
                    // parameter name.
                    Assert.Equal("BOOKED=2024013100", new QueryParam(invoices["BOOKED"]).Name + "=" + invoices["BOOKED"].Value);
                });
        }

        [Fact]
        public void AnEmptyRequiredParameterIsReportedOrRefused()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    WadlFilter filter = await Filter("Partner invoices");
                    filter["PARTNER"].Value = "";
                    string message = null;
                    // ExistsEmptyValue returns true and passes the callback a text that ends with
                    // the quoted label of the empty parameter.
                    Assert.True(filter.ExistsEmptyValue(m => message = m));
                    Assert.Equal(Strings.EmptyFilterParam + " \"Partner\"", message);
                    // Without a callback, Add throws for the empty required parameter. With one it
                    // reports the problem and leaves the parameter out of the query.
                    Assert.Throws<InvalidQueryException>(() => new QueryWithParams("/rest/Invoice/view/102").Add(filter));
                    string skipped = new QueryWithParams("/rest/Invoice/view/102").Add(filter, m => message = "again").ToString();
                    Assert.DoesNotContain("PARTNER", skipped);
                    Assert.Equal("again", message);

                    var saved = new QueryWithParams("/rest/Invoice/view/102?PARTNER=3&hierarchy=false&limit=-1&title=true");
                    filter["PARTNER"].Value = "5";
                    saved.UpdateFilter(filter);
                    // UpdateFilter keeps the query's non-filter parameters in place. The saved
                    // PARTNER is removed from its old position and added again with the other
                    // filter parameters after them, carrying the control's new value.
                    Assert.Equal(new[] { "hierarchy", "limit", "title", "PARTNER", "STATUS", "DATE", "AMOUNT" }, saved.Params.Select(p => p.Name));
                    Assert.Equal("5", saved.Params.Single(p => p.Name == "PARTNER").Value);
                });
        }

        /// <summary>
        /// Finds the report link, loads the filters of its WADL and picks the one for the report's
        /// view. GeneratePropsTable creates the controls the tests then set, with a handler that
        /// does nothing.
        /// </summary>
        private static async Task<WadlFilter> Filter(string report)
        {
            RESTParsers.JalvodexLink link = await Host.Report(report);
            WadlFilter filter = (await new RestClient(link.orgPk).GetFiltersFromWadl(link.wadlQuery))[link.sk_reg_id_view.id];
            new TabControl().GeneratePropsTable(filter, (s, e) => { });
            return filter;
        }
    }
}
