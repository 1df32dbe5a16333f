/*
 * Loads the add-in into a fresh host and checks that Globals hold the same add-in and ribbon
 * objects. It also checks that exactly one task pane exists, that its PropsUserControl points back
 * at it, and that automation returns AddInUtilities.
 */
using System.Linq;
using Microsoft.Office.Tools;
using Xunit;

namespace RestExcelAddIn.Tests
{
    public class StartupTests
    {
        [Fact]
        public void HostStartupJoinsGlobalsRibbonPaneAndAutomationObject()
        {
            using (var server = new RestServerProcess())
                Ui.Run(async () =>
                {
                    Host host = Host.Load(server);
                    Assert.Same(host.AddIn, Globals.ThisAddIn);
                    Assert.Same(host.Ribbon, Globals.Ribbons.HorizonRibbon);
                    Assert.Equal("From REST", host.Ribbon.btnFromREST.Label);
                    CustomTaskPane pane = host.AddIn.CustomTaskPanes.Single();
                    var props = Assert.IsType<PropsUserControl>(pane.Control);
                    Assert.Same(pane, props.PropsPane);
                    Assert.IsType<AddInUtilities>(host.Macro);
                    pane.Visible = true;
                    pane.Visible = false; // PaneVisibleChanged clears the pane
                    Assert.False(host.AddIn.IsVisiblePane());
                    // This is the lambda's only await, which lets it serve as the Func<Task> that
                    // Run expects.
                    await System.Threading.Tasks.Task.CompletedTask;
                });
        }
    }
}
