/*
 * Tests the path from a REST view query to filled data: FillTable and FillExcelSheet against a
 * running test server, the Excel formats an ExcelColumn derives from an XSD type, the page-wise
 * writing of ExcelCellBuffer, and the static helpers for key and code columns, schema enumerations
 * and hrefs. The server-backed tests go through WithServer, which starts the server, loads the
 * host and then runs the body. The other tests build their objects directly and start no server. A
 * test that expects a message box passes an answer callback that records the box's text and closes
 * the box, so the awaited fill can finish.
 */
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
        /// <summary>
        /// The server process lives for the whole Ui.Run call and is disposed afterwards. The
        /// answer callback is passed on to Ui.Run, which the tests use to handle forms shown during
        /// the body; it stays null for tests that expect no form.
        /// </summary>
        private static void WithServer(Func<System.Threading.Tasks.Task> test, Action<System.Windows.Forms.Form> answer = null)
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    // The host is loaded against this server before the body runs, so every test
                    // body starts from a loaded add-in.
                    Host.Load(server);
                    await test();
                }, answer);
        }

        [Fact]
        public void RowsReadNestedForeignKeyEnumeratedAndInterimDateColumns()
        {
            WithServer(async () =>
            {
                // STATUS=4 selects the cancelled invoices (see the Status assertion below).
                // title=true makes a foreign-key column show its title; the next test leaves it
                // out and gets the key instead.
                JalvodexTable table = await new RestClient(1).FillTable("/rest/Invoice/view/101?STATUS=4&hierarchy=false&limit=-1&title=true");
                Assert.Equal(4, table.Rows.Count);
                DataRow row = table.Rows[0];
                Assert.Equal("/rest/Invoice/22", table.GetKey(row));     // the hidden key column
                Assert.Equal("INV-2024-022", table.GetCode(row));
                // Assert.Equal on a boxed cell value also compares types, so the amount must come
                // back as a decimal and the VAT on the next line as a double.
                Assert.Equal(3334.87m, row["Sum.Amount"]);                 // INV/SUM/AMOUNT
                Assert.Equal(700.32, row["Sum.VAT"]);
                Assert.Equal("Nordic Paper AS", row["Partner"]);          // the foreign key's title
                Assert.Equal("Cancelled", row["Status"]);                 // the XSD enumeration's label
                // The booking period is an interim date column, so only its date part is compared;
                // the created value is compared in full, down to the second.
                Assert.Equal(new DateTime(2024, 4, 30), ((DateTime)row["Booking period"]).Date);
                Assert.Equal(new DateTime(2024, 4, 6, 8, 20, 48), row["Created"]);
                // The key column is in the table but is marked not visible, so it is not shown to
                // the user.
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
                // FillExcelSheet returns true on success. With A1 as the anchor, the header lands
                // on row 2 and the first data row on row 3.
                Assert.True(await new RestClient(1).FillExcelSheet(query, sheet.Range["A1"], 102, "Partner invoices"));
                Assert.Equal("Partner", sheet.Range["C2"].Value2);
                // Convert.ToString lets the check pass whether Excel holds the key as the text 3
                // or as the number 3. This is the same PARTNER value the query filters on.
                Assert.Equal("3", Convert.ToString(sheet.Range["C3"].Value2));
            });
        }

        [Fact]
        public void AValueTheServerCannotConvertEndsTheFillWithItsMessage()
        {
            var messages = new List<string>();
            WithServer(async () =>
            {
                // An unparsable DATE makes FillTable return null instead of a partial table. Every
                // message box shown along the way has to quote the rejected value.
                Assert.Null(await new RestClient(1).FillTable("/rest/Invoice/view/101?DATE=notadate&hierarchy=false"));
                Assert.NotEmpty(messages);
                Assert.All(messages, m => Assert.Contains("notadate", m));
            }, form =>
            {
                // Closing the box after recording it lets the fill that waits on the dialog go on
                // and return.
                messages.Add(Ui.MessageText(form));
                form.Close();
            });
        }

        [Fact]
        public void ExcelFormatsFollowTheColumnTypeAndFormat()
        {
            // Builds a throwaway column from an XSD type, a .NET type and a format string, and
            // keeps only the derived Excel format and alignment.
            ExcelType Column(XsdDefType type, Type dataType, string format) =>
                new ExcelColumn("c", dataType, format, RestXsd.DefTypes[type]).ExcelType;

            // A double column takes the given format as it is. The int case on the next line
            // ignores the same format and keeps its type's own "0".
            Assert.Equal("#,##0.00", Column(XsdDefType.@double, typeof(double), "#,##0.00").NumberFormat);
            Assert.Equal("0", Column(XsdDefType.@int, typeof(int), "#,##0.00").NumberFormat);       // ints keep theirs
            Assert.Equal("0.00", Column(XsdDefType.@double, typeof(double), "").NumberFormat);       // no format: the type's
            // In the given format, nn stands for minutes and is turned into Excel's mm, so hh:nn
            // becomes hh:mm.
            Assert.Equal("dd.mm.yyyy hh:mm", Column(XsdDefType.dateTime, typeof(DateTime), "dd.mm.yyyy hh:nn").NumberFormat);
            // Numbers are right-aligned and strings left-aligned; a null format is accepted for a
            // string column.
            Assert.Equal(Excel.XlHAlign.xlHAlignRight, Column(XsdDefType.@double, typeof(double), "0.0").HorizontalAlignment);
            Assert.Equal(Excel.XlHAlign.xlHAlignLeft, Column(XsdDefType.@string, typeof(string), null).HorizontalAlignment);
            // A literal percent sign is escaped as \%, so Excel shows the sign without multiplying
            // the value by 100.
            Assert.Equal("0.0\\%", new ExcelType("0.0%", Excel.XlHAlign.xlHAlignRight).NumberFormat);
            // With the third argument true, hh:nn:ss.zzz becomes hh:mm:ss.: nn turns into mm, and
            // the zzz part is dropped while the dot stays.
            Assert.Equal("hh:mm:ss.", new ExcelType("hh:nn:ss.zzz", Excel.XlHAlign.xlHAlignLeft, true).NumberFormat);
            string time = Column(XsdDefType.time, typeof(DateTime), "").NumberFormat;     // a time of day, not a date
            // The time format is not compared exactly. It only has to show seconds and no year.
            Assert.Contains("ss", time);
            Assert.DoesNotContain("yy", time);
        }

        [Fact]
        public void AFormatChangedOnALaterPageLandsOnItsOwnRow()
        {
            // Runs in its own Excel instance with a new workbook, so the buffer writes to a real
            // sheet without the add-in host or a server.
            var app = new Excel.Application();
            app.Workbooks.Add();
            var sheet = (Excel.Worksheet)app.ActiveSheet;
            var columns = new ExcelColumns();
            columns.AddExcelColumn(new JalvodexTableColumnMetadata { description = "Period", xsdType = RestXsd.DefTypes[XsdDefType.date] });
            var buffer = new ExcelCellBuffer();
            buffer.Initialize(sheet.Range["A1"], 2, columns);   // pages of two rows: header and row 1, rows 2 and 3
            buffer.FillTableHeaders();
            // Three data rows with a page size of two: row 1 is written with the header page, and
            // rows 2 and 3 with the next page. On day 2 the format is switched just before IncRow
            // moves on.
            for (int day = 1; day <= 3; day++)
            {
                buffer.AddDataField(0, new DateTime(2024, 1, day));
                if (day == 2)
                    buffer.UpdateCellFormat(0, RestXsd.ExcelInterimDateType);
                buffer.IncRow();
            }
            // Only A3, the cell of day 2, takes the interim format. A2 and A4, on either side and
            // on different pages, keep the column's date format, so a format changed on a later
            // page applies only to its own row.
            Assert.Equal(RestXsd.ExcelInterimDateType.NumberFormat, sheet.Range["A3"].NumberFormat);
            Assert.Equal(RestXsd.ExcelDateType.NumberFormat, sheet.Range["A2"].NumberFormat);
            Assert.Equal(RestXsd.ExcelDateType.NumberFormat, sheet.Range["A4"].NumberFormat);
        }

        [Fact]
        public void AColumnNamedTwiceKeepsTheKeyAndCodeColumnsThatWereAdded()
        {
            // Every column is a string column; the tests vary only the description and the column
            // type.
            JalvodexTableColumnMetadata Column(string name, string type) =>
                new JalvodexTableColumnMetadata { description = name, columntype = type, xsdType = RestXsd.DefTypes[XsdDefType.@string] };
            var table = new JalvodexTable();
            table.AddColumn(Column("Key", "key"));
            table.AddColumn(Column("Code", "code"));
            // A second column named Code or Key is refused with -1, whatever column type it
            // claims. The refusal must not take over the key and code roles that the first two
            // columns set.
            Assert.Equal(-1, table.AddColumn(Column("Code", "key")));
            Assert.Equal(-1, table.AddColumn(Column("Key", "code")));
            DataRow row = table.Rows.Add("/rest/Partner/5", "P-5");
            // GetKey and GetCode still read the values of the first and second columns.
            Assert.Equal("/rest/Partner/5", table.GetKey(row));
            Assert.Equal("P-5", table.GetCode(row));
        }

        [Fact]
        public void SchemaEnumerationsOfAnyIntegerBaseGiveTheirLabels()
        {
            // The enumeration restricts xs:long rather than a narrower integer type, which shows
            // that labels work for any integer base. Value 1 carries a documentation label and
            // value 2 has none.
            const string xsd = @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:simpleType name=""Priority""><xs:restriction base=""xs:long"">
    <xs:enumeration value=""1""><xs:annotation><xs:documentation>High</xs:documentation></xs:annotation></xs:enumeration>
    <xs:enumeration value=""2""/>
  </xs:restriction></xs:simpleType>
</xs:schema>";
            var types = new XsdTypes();
            // The schema is parsed from a memory stream, so this test starts no server.
            new XsdParser("urn:test", types).RetrieveFromStream(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xsd)), new HttpGetRequestState("/rest/Test.xsd"));
            Assert.Equal("High", types["Priority"].ParseSimple("1", true));
            Assert.Equal("2", types["Priority"].ParseSimple("2", true));   // no label: the value itself
            // An XsdInterimDate whose value was never set gives an empty string as its WADL data.
            Assert.Equal("", new XsdInterimDate().GetWadlData());            // an interim date never set is empty
        }

        [Fact]
        public void HrefsGiveObjectNameAndKey()
        {
            // ExtractPk reads the number after the object name; a non-numeric tail gives 0 instead
            // of throwing (last line). ExtractObjectName and ExtractId read the segment after
            // /rest/ and the segment after view/. An href that does not start with /rest/ counts
            // as invalid.
            Assert.Equal(5, JalvodexPkHRef.ExtractPk("/rest/Partner/5"));
            Assert.Equal("Invoice", JalvodexPkHRef.ExtractObjectName("/rest/Invoice/view/101"));
            Assert.Equal("101", JalvodexPkHRef.ExtractId("/rest/Invoice/view/101"));
            Assert.True(new JalvodexPkHRef("/other/Partner/5").IsInvalidHRef());
            Assert.Equal(0, JalvodexPkHRef.ExtractPk("/rest/Partner/abc"));
        }
    }
}
