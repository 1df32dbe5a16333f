using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTParsers;
using RestExcelAddIn.RESTXsd;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn.Tests
{
    /// <summary>The rules the fill rests on: the row parser, XSD types, Excel formats and server errors.</summary>
    public class ParserTests
    {
        private static void WithServer(Func<System.Threading.Tasks.Task> test, Action<System.Windows.Forms.Form> answer = null)
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host.Load(server);
                    await test();
                }, answer);
        }

        [Fact]
        public void RowsReadNestedForeignKeyEnumeratedAndInterimDateColumns()
        {
            WithServer(async () =>
            {
                JalvodexTable table = await new RestClient(1).FillTable("/rest/Invoice/view/101?STATUS=4&hierarchy=false&limit=-1&title=true");
                Assert.Equal(4, table.Rows.Count);
                DataRow row = table.Rows[0];
                Assert.Equal("/rest/Invoice/22", table.GetKey(row));     // the hidden key column
                Assert.Equal("INV-2024-022", table.GetCode(row));
                Assert.Equal(3334.87m, row["Sum.Amount"]);                 // INV/SUM/AMOUNT
                Assert.Equal(700.32, row["Sum.VAT"]);
                Assert.Equal("Nordic Paper AS", row["Partner"]);          // the foreign key's title
                Assert.Equal("Cancelled", row["Status"]);                 // the XSD enumeration's label
                Assert.Equal(new DateTime(2024, 4, 30), ((DateTime)row["Booking period"]).Date);
                Assert.Equal(new DateTime(2024, 4, 6, 8, 20, 48), row["Created"]);
                Assert.False(((JALVODEXDataColumn)table.Columns["Invoice key"]).Visible);
            });
        }

        [Fact]
        public void WithoutTitlesAForeignKeyShowsItsKey()
        {
            WithServer(async () =>
            {
                var sheet = (Excel.Worksheet)Globals.ThisAddIn.ActiveSheet;
                var query = new QueryWithParams("/rest/Invoice/view/102?PARTNER=3&STATUS=4&hierarchy=false&limit=-1");
                Assert.True(await new RestClient(1).FillExcelSheet(query, sheet.Range["A1"], 102, "Partner invoices"));
                Assert.Equal("Partner", sheet.Range["C2"].Value2);
                Assert.Equal("3", Convert.ToString(sheet.Range["C3"].Value2));
            });
        }

        [Fact]
        public void AValueTheServerCannotConvertEndsTheFillWithItsMessage()
        {
            var messages = new List<string>();
            WithServer(async () =>
            {
                Assert.Null(await new RestClient(1).FillTable("/rest/Invoice/view/101?DATE=notadate&hierarchy=false"));
                Assert.NotEmpty(messages);
                Assert.All(messages, m => Assert.Contains("notadate", m));
            }, form =>
            {
                messages.Add(Ui.MessageText(form));
                form.Close();
            });
        }

        [Fact]
        public void ExcelFormatsFollowTheColumnTypeAndFormat()
        {
            ExcelType Column(XsdDefType type, Type dataType, string format) =>
                new ExcelColumn("c", dataType, format, RestXsd.DefTypes[type]).ExcelType;

            Assert.Equal("#,##0.00", Column(XsdDefType.@double, typeof(double), "#,##0.00").NumberFormat);
            Assert.Equal("0", Column(XsdDefType.@int, typeof(int), "#,##0.00").NumberFormat);       // ints keep theirs
            Assert.Equal("0.00", Column(XsdDefType.@double, typeof(double), "").NumberFormat);       // no format: the type's
            Assert.Equal("dd.mm.yyyy hh:mm", Column(XsdDefType.dateTime, typeof(DateTime), "dd.mm.yyyy hh:nn").NumberFormat);
            Assert.Equal(Excel.XlHAlign.xlHAlignRight, Column(XsdDefType.@double, typeof(double), "0.0").HorizontalAlignment);
            Assert.Equal(Excel.XlHAlign.xlHAlignLeft, Column(XsdDefType.@string, typeof(string), null).HorizontalAlignment);
            Assert.Equal("0.0\\%", new ExcelType("0.0%", Excel.XlHAlign.xlHAlignRight).NumberFormat);
            Assert.Equal("hh:mm:ss.", new ExcelType("hh:nn:ss.zzz", Excel.XlHAlign.xlHAlignLeft, true).NumberFormat);
        }

        [Fact]
        public void HrefsGiveObjectNameAndKey()
        {
            Assert.Equal(5, JalvodexPkHRef.ExtractPk("/rest/Partner/5"));
            Assert.Equal("Invoice", JalvodexPkHRef.ExtractObjectName("/rest/Invoice/view/101"));
            Assert.Equal("101", JalvodexPkHRef.ExtractId("/rest/Invoice/view/101"));
            Assert.True(new JalvodexPkHRef("/other/Partner/5").IsInvalidHRef());
            Assert.Equal(0, JalvodexPkHRef.ExtractPk("/rest/Partner/abc"));
        }
    }
}
