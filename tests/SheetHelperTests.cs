/*
 * Tests the worksheet extension methods that build and apply sheet names for reports, the tagging
 * of inserted list objects through RestExcelTag and a GUID comment, and how
 * RESTPasswordRequirement maps rule codes and fills their texts. The renaming and tagging tests
 * insert a report from a running test server. The name and password-rule tests are plain calls.
 */
using System;
using System.Linq;
using RestExcelAddIn.Helpers;
using RestExcelAddIn.RESTConn;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace RestExcelAddIn.Tests
{
    /// <summary>Sheet names, table tags and password rule texts.</summary>
    public class SheetHelperTests
    {
        [Fact]
        public void SheetNamesAreMadeValidShortAndUnique()
        {
            // Each character Excel forbids in a sheet name becomes an underscore, and a long name
            // is cut to Excel's 31-character limit.
            Assert.Equal("a_b_c_d_e_f_g", WorksheetExtensionMethods.CreateValidWorksheetName("a/b?c*d[e]f:g"));
            Assert.Equal(31, WorksheetExtensionMethods.CreateValidWorksheetName(new string('x', 40)).Length);
            // AddSheetCounter shortens the base so that base plus (n) fits in 31 characters: 30
            // x's with (12) keep 27, since 27 + 4 = 31. A short base is kept whole.
            Assert.Equal(new string('x', 27) + "(12)", WorksheetExtensionMethods.AddSheetCounter(new string('x', 30), 12));
            Assert.Equal("Stock(2)", WorksheetExtensionMethods.AddSheetCounter("Stock", 2));
        }

        [Fact]
        public void OnlyDefaultNamedSheetsAreRenamedAndATakenNameGetsACounter()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Assert.True(await Host.Insert("Stock", host.Sheet));
                    Excel.Worksheet second = host.Book.Worksheets.Add();
                    // A name already taken by another sheet gets the counter (1).
                    second.Rename("Stock", null);
                    Assert.Equal("Stock(1)", second.Name);
                    second.Name = "My data";
                    // A sheet whose name was set by the user keeps it, unless that name is passed
                    // as the sheet's previous report name.
                    second.Rename("Invoices", null);
                    Assert.Equal("My data", second.Name);
                    second.Rename("Invoices", "My data");   // still the name of its last report
                    Assert.Equal("Invoices", second.Name);
                    Excel.Worksheet third = host.Book.Worksheets.Add();
                    // Only the name being taken matters here, not whether that sheet holds a
                    // report.
                    third.Rename("Invoices", null);   // the sheet of that name holds no table
                    Assert.Equal("Invoices(1)", third.Name);
                });
        }

        [Fact]
        public void ATableIsTaggedByAGuidCommentAndItsTagCanComeFromTheSheet()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Assert.True(await Host.Insert("Stock", host.Sheet));
                    Excel.ListObject table = host.Sheet.ListObjects[1];
                    Microsoft.Office.Tools.Excel.ListObject vsto = Globals.Factory.GetVstoObject(table);
                    var tag = (RestExcelTag)vsto.Tag;
                    Assert.True(table.HasRestExcelTag());
                    Assert.Equal("$A$1", vsto.GetTitleTopLeft().Address);

                    vsto.Tag = null; // e.g. after the workbook was reopened
                    // Without the Tag, GetRestExcelTag throws and GetRestExcelTagOrNull gives
                    // null. Given the sheet's VSTO object, the tag is rebuilt from the JSON stored
                    // as a sheet property under the tag's id.
                    Assert.Throws<RestTagException>(() => vsto.GetRestExcelTag());
                    Assert.Null(vsto.GetRestExcelTagOrNull());
                    Microsoft.Office.Tools.Excel.Worksheet sheet = host.Sheet.GetVstoObject();
                    sheet.SetProperty(tag.id, tag.ToJson());
                    Assert.Equal(tag.reportQueryList.ToString(), vsto.GetRestExcelTag(sheet).reportQueryList.ToString());

                    // The table comment has to parse as a GUID for HasRestExcelTag to be true.
                    table.Comment = "not a guid";
                    Assert.False(table.HasRestExcelTag());
                });
        }

        [Fact]
        public void PasswordRuleTextsShowTheirValue()
        {
            // The ? in the rule text is replaced by the value. A rule with an empty value keeps
            // its text unchanged, and an unknown code maps to NO_REQ.
            var length = new RESTPasswordRequirement("WD_LEN", "8", "At least ? characters");
            Assert.Equal(PasswordRequirements.WD_LEN, length.requirement);
            Assert.Equal("At least 8 characters", length.userText);
            Assert.Equal("Both cases", new RESTPasswordRequirement("WD_CASE", "", "Both cases").userText);
            Assert.Equal(PasswordRequirements.NO_REQ, new RESTPasswordRequirement("WD_OTHER", "1", "x").requirement);
        }
    }
}
