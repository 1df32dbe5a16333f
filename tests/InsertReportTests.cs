/*
 * Inserts the Invoices report filtered to STATUS 3 and checks the result cell by cell. It covers
 * the title in A1, a single table starting at A2 whose comment is a GUID equal to its tag's id,
 * and the STATUS kept in the tag. It also checks the header texts, the status column, the partner
 * shown by its title, and number formats and alignment per column type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RestExcelAddIn.RESTWadl;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn.Tests
{
    public class InsertReportTests
    {
        [Fact]
        public void FilledReportHasTitleHeaderRowsFormatsAndTaggedTable()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Excel.Worksheet sheet = host.Sheet;
                    // The third argument edits the filter before inserting. STATUS 3 yields rows
                    // whose Status reads Paid.
                    Assert.True(await Host.Insert("Invoices", sheet, f => f["STATUS"].Value = "3"));

                    Assert.StartsWith("Invoices /", (string)sheet.Range["A1"].Value2);
                    Excel.ListObject table = sheet.ListObjects.Cast<Excel.ListObject>().Single();
                    Assert.Equal("$A$2:$I$36", table.Range.Address); // header + the 34 paid invoices
                    Assert.True(Guid.TryParse(table.Comment, out _));
                    var tag = (RestExcelTag)Globals.Factory.GetVstoObject(table).Tag;
                    Assert.Equal(table.Comment, tag.id);
                    Assert.Equal("3", tag.reportQueryList.Params.Single(p => p.Name == "STATUS").Value);

                    // Value2 of a multi-cell range is a 1-based object[,]: row 1 holds the
                    // headers, data starts at row 2, and column 8 is Status.
                    object[,] rows = (object[,])table.Range.Value2;
                    Assert.Equal(new object[] { "Number", "Date", "Created", "Partner", "Items", "Sum.Amount", "Sum.VAT", "Status", "Booking period" },
                        Enumerable.Range(1, 9).Select(c => rows[1, c]));
                    Assert.All(Enumerable.Range(2, 34), r => Assert.Equal("Paid", rows[r, 8]));
                    Assert.Equal("Vilnius Trade UAB", rows[2, 4]); // partner of INV-2024-002, the first paid one, by its title
                    // Row 3 is the first data row. G is Sum.VAT, F is Sum.Amount and B is Date.
                    Assert.Equal("#,##0.00", sheet.Range["G3"].NumberFormat); // a double takes the column's format
                    Assert.Equal("0.00", sheet.Range["F3"].NumberFormat);     // a decimal keeps the default
                    Assert.Equal(Excel.XlHAlign.xlHAlignRight, sheet.Range["F3"].HorizontalAlignment);
                    Assert.Equal("dd.mm.yyyy", sheet.Range["B3"].NumberFormat);
                    Assert.Equal("Invoices", sheet.Name);
                });
        }
    }
}
