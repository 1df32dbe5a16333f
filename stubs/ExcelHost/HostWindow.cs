// Stand-in for Excel's window: the add-in's ribbon tab (built from its own ribbon objects), the
// active sheet's cells in a grid, the sheet tabs and the add-in's task pane. Nothing more.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using RestExcelAddIn;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public class HostWindow : Form
    {
        private readonly Excel.Application app;
        private readonly ThisAddIn addIn;
        private readonly Dictionary<RibbonControl, Button> ribbonButtons = new Dictionary<RibbonControl, Button>();
        /// <summary>
        /// Read-only: cells cannot be edited in this window, unlike Excel's grid, so the sheet
        /// changes only through the object model.
        /// </summary>
        private readonly DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false, RowHeadersWidth = 60, BackgroundColor = Color.White
        };
        private readonly TabControl sheetTabs = new TabControl { Dock = DockStyle.Bottom, Height = 24, Alignment = TabAlignment.Bottom };
        private readonly Panel paneHost = new Panel { Dock = DockStyle.Right, Visible = false };
        private readonly Label paneTitle = new Label { Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripStatusLabel cellInfo = new ToolStripStatusLabel();
        /// <summary>
        /// Unlike Excel, the window does not redraw on each change: every 250 ms tick copies the
        /// model into the controls, and the dirty flag set by the events below decides whether the
        /// grid is rebuilt.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 250 };
        private bool dirty = true, syncingTabs;

        public HostWindow(Excel.Application app, ThisAddIn addIn, IEnumerable<RibbonBase> ribbons)
        {
            this.app = app;
            this.addIn = addIn;
            Text = "Excel host - " + app.ActiveWorkbook?.Name;
            Size = new Size(1100, 700);
            var ribbonBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 84, WrapContents = false, BackColor = SystemColors.ControlLight };
            foreach (RibbonBase ribbon in ribbons)
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    ribbonBar.Controls.Add(new Label { Text = tab.Label, AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(6, 24, 6, 0) });
                    foreach (RibbonGroup group in tab.Groups)
                        ribbonBar.Controls.Add(MakeGroup(group));
                }
            var status = new StatusStrip();
            status.Items.Add(cellInfo);
            paneHost.Controls.Add(paneTitle);
            Controls.Add(grid);
            Controls.Add(paneHost);
            Controls.Add(sheetTabs);
            Controls.Add(ribbonBar);
            Controls.Add(status);

            grid.CellEnter += (s, e) => ShowCellInfo(e.RowIndex + 1, e.ColumnIndex + 1);
            sheetTabs.SelectedIndexChanged += (s, e) =>
            {
                if (!syncingTabs && sheetTabs.SelectedTab?.Tag is Excel.Worksheet ws)
                    ws.Activate();
            };
            app.SheetChange += (sh, target) => dirty = true;
            app.SheetActivate += sh => dirty = true;
            app.WorkbookActivate += wb => dirty = true;
            foreach (CustomTaskPane pane in addIn.CustomTaskPanes)
                pane.VisibleChanged += (s, e) => ShowPanes();
            timer.Tick += (s, e) => SyncWithHost();
            timer.Start();
        }

        /// <summary>A ribbon group: its controls in a row, its label under them.</summary>
        private Control MakeGroup(RibbonGroup group)
        {
            var box = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, BorderStyle = BorderStyle.FixedSingle };
            var items = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            foreach (RibbonControl control in group.Items)
            {
                var button = new Button { Text = LabelOf(control), AutoSize = true, MinimumSize = new Size(70, 48) };
                if (control is RibbonButton ribbonButton)
                    button.Click += (s, e) => Act(ribbonButton.PerformClick);
                else if (control is RibbonMenu menu)
                    button.Click += (s, e) => ShowMenu(menu, button);
                ribbonButtons.Add(control, button);
                items.Controls.Add(button);
            }
            box.Controls.Add(items);
            box.Controls.Add(new Label { Text = group.Label, AutoSize = true, ForeColor = SystemColors.GrayText });
            return box;
        }

        private static string LabelOf(RibbonControl control) => control is RibbonMenu ? control.Label + " \u25BE" : control.Label;

        /// <summary>Opens a menu the way the ribbon does: ItemsLoading first, then its items.</summary>
        private void ShowMenu(RibbonMenu menu, Button button)
        {
            Act(menu.PerformItemsLoading);
            var strip = new ContextMenuStrip();
            foreach (RibbonControl item in menu.Items)
            {
                // Only RibbonButton items get a click action; any other kind of menu item appears
                // as a plain entry that does nothing.
                var menuItem = new ToolStripMenuItem(item.Label) { Enabled = item.Enabled };
                if (item is RibbonButton itemButton)
                {
                    menuItem.Image = itemButton.Image;
                    menuItem.Click += (s, e) => Act(itemButton.PerformClick);
                }
                strip.Items.Add(menuItem);
            }
            strip.Show(button, 0, button.Height);
        }

        private void Act(Action action)
        {
            action();
            dirty = true;
        }

        private void SyncWithHost()
        {
            foreach (var pair in ribbonButtons)
            {
                pair.Value.Enabled = pair.Key.Enabled;
                pair.Value.Text = LabelOf(pair.Key);
            }
            SyncSheetTabs();
            if (!dirty)
                return;
            dirty = false;
            ShowSheet(app.ActiveSheet as Excel.Worksheet);
            ShowPanes();
        }

        private void SyncSheetTabs()
        {
            syncingTabs = true;
            try
            {
                List<Excel.Worksheet> sheets = app.ActiveWorkbook?.Worksheets.ToList() ?? new List<Excel.Worksheet>();
                if (!sheets.SequenceEqual(sheetTabs.TabPages.Cast<TabPage>().Select(p => p.Tag as Excel.Worksheet))
                    || sheets.Where((ws, i) => sheetTabs.TabPages[i].Text != ws.Name).Any())
                {
                    sheetTabs.TabPages.Clear();
                    foreach (Excel.Worksheet ws in sheets)
                        sheetTabs.TabPages.Add(new TabPage(ws.Name) { Tag = ws });
                }
                int active = sheets.IndexOf(app.ActiveSheet as Excel.Worksheet);
                if (active >= 0)
                    sheetTabs.SelectedIndex = active;
            }
            finally
            {
                syncingTabs = false;
            }
        }

        /// <summary>Writes the sheet's used cells (at least A1:H20) into the grid, with the header style and alignment.</summary>
        private void ShowSheet(Excel.Worksheet ws)
        {
            grid.Rows.Clear();
            if (ws == null)
                return;
            Excel.Range used = ws.UsedRange;
            // The grid ends at the used range or at row 20 and column H, whichever is further,
            // where Excel's sheet has no such end; a used range of B2:C30 gives 30 rows by 8
            // columns.
            int rows = Math.Max(20, used.Row + used.Rows.Count - 1);
            int columns = Math.Max(8, used.Column + used.Columns.Count - 1);
            grid.ColumnCount = columns;
            for (int c = 1; c <= columns; c++)
            {
                grid.Columns[c - 1].HeaderText = ColumnName(c);
                grid.Columns[c - 1].SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns[c - 1].MinimumWidth = 60;
            }
            Excel.Range block = ws.Range["A1"].Resize[rows, columns];
            grid.RowCount = rows;
            for (int r = 1; r <= rows; r++)
            {
                grid.Rows[r - 1].HeaderCell.Value = r.ToString(CultureInfo.InvariantCulture);
                for (int c = 1; c <= columns; c++)
                {
                    Excel.Range cell = block.Cells[r, c];
                    DataGridViewCell view = grid.Rows[r - 1].Cells[c - 1];
                    view.Value = Display(cell.Value2, cell.NumberFormat);
                    if (cell.HorizontalAlignment == Excel.XlHAlign.xlHAlignRight)
                        view.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                    // Cells with a bold style take their style's fill, and table cells take two
                    // fixed shades, not the colours of the table's TableStyle as Excel draws them.
                    if (cell.Style is Excel.Style style && style.Font.Bold)
                    {
                        view.Style.Font = new Font(grid.Font, FontStyle.Bold);
                        view.Style.BackColor = ColorTranslator.FromOle((int)style.Interior.Color);
                    }
                    else if (cell.ListObject != null)
                        view.Style.BackColor = r == cell.ListObject.HeaderRowRange.Row ? Color.LightSteelBlue : Color.AliceBlue;
                }
            }
            grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
            Excel.Range active = app.ActiveCell;
            if (active != null && active.Row <= rows && active.Column <= columns)
                grid.CurrentCell = grid.Rows[active.Row - 1].Cells[active.Column - 1];
        }

        private void ShowCellInfo(int row, int column)
        {
            if (!(app.ActiveSheet is Excel.Worksheet ws) || row < 1 || column < 1)
                return;
            Excel.Range cell = ws.Range[ColumnName(column) + row];
            cellInfo.Text = $"{cell.Address}: {cell.Value2}   NumberFormat: {cell.NumberFormat}   Alignment: {cell.HorizontalAlignment}"
                + $"   Style: {(cell.Style as Excel.Style)?.Name}   Table: {cell.ListObject?.Name}";
        }

        /// <summary>A cell's value as the number format shows it, roughly: dates as dates, numbers with their digits.</summary>
        private static string Display(object value, string format)
        {
            if (!(value is double number) || string.IsNullOrEmpty(format) || format == "General" || format == "@")
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            try
            {
                string netFormat = format.Replace("\\", "");
                if (format.IndexOfAny(new[] { 'y', 'd' }) >= 0)
                    return DateTime.FromOADate(number).ToString(netFormat.Replace("m", "M").Replace("h", "H").Replace("H:MM", "H:mm"), CultureInfo.CurrentCulture);
                return number.ToString(netFormat, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        private static string ColumnName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        /// <summary>Shows the add-in's visible task pane beside the grid.</summary>
        private void ShowPanes()
        {
            // Only the first visible pane is shown; Excel can dock several visible task panes at
            // once.
            CustomTaskPane visible = addIn.CustomTaskPanes.FirstOrDefault(p => p.Visible);
            foreach (Control control in paneHost.Controls.Cast<Control>().ToArray())
                if (control != paneTitle && control != visible?.Control)
                    paneHost.Controls.Remove(control);
            paneHost.Visible = visible != null;
            if (visible == null)
                return;
            paneHost.Width = visible.Width;
            paneTitle.Text = visible.Title;
            if (visible.Control.Parent != paneHost)
            {
                visible.Control.Dock = DockStyle.Fill;
                paneHost.Controls.Add(visible.Control);
                visible.Control.BringToFront();
            }
        }
    }
}
