// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel): in-memory application,
// workbooks, sheets, tables, custom properties, styles and table styles; only the members the add-in
// uses, plus the few a host program needs to drive it (Workbooks.Add, Workbook.Activate, events).
// Cells and addresses are in Range.cs. Errors Excel would raise are thrown as COMException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Only four of Excel's horizontal alignments; others such as fill and justify are not defined
    /// here.
    /// </summary>
    public enum XlHAlign { xlHAlignGeneral = 1, xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152 }

    public enum XlMousePointer { xlDefault = -4143, xlNorthwestArrow = 1, xlWait = 2, xlIBeam = 3 }

    public enum XlTableStyleElementType
    {
        xlWholeTable = 0, xlHeaderRow = 1, xlTotalRow = 2,
        xlRowStripe1 = 5, xlRowStripe2 = 6, xlColumnStripe1 = 7, xlColumnStripe2 = 8
    }

    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);

    /// <summary>The running spreadsheet program: its workbooks, what is active, and its events.</summary>
    public class Application
    {
        private Workbook activeWorkbook;

        public Application()
        {
            Workbooks = new Workbooks(this);
            CommandBars = new Microsoft.Office.Core.CommandBars();
        }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => activeWorkbook;
        public object ActiveSheet => activeWorkbook?.ActiveSheet;
        /// <summary>The active sheet's active cell, or null when no worksheet is active.</summary>
        public Range ActiveCell => (ActiveSheet as Worksheet)?.ActiveCell;
        public Window ActiveWindow => activeWorkbook?.Window;
        /// <summary>The active workbook's worksheets.</summary>
        public Sheets Worksheets => (activeWorkbook ?? throw new COMException("No workbook is open.")).Worksheets;
        /// <summary>Handle of the main window; the host program sets it to its own window.</summary>
        public int Hwnd { get; set; }
        /// <summary>
        /// Interactive, DisplayAlerts and Cursor are only stored and nothing here reads them,
        /// whereas in Excel they block user input, suppress prompts and change the mouse pointer.
        /// </summary>
        public bool Interactive { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        public Microsoft.Office.Core.CommandBars CommandBars { get; }
        public Microsoft.Office.Core.COMAddIns COMAddIns { get; } = new Microsoft.Office.Core.COMAddIns();

        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        /// <summary>Raised after cell values of a sheet were written or cleared.</summary>
        public event AppEvents_SheetChangeEventHandler SheetChange;

        internal void ActivateWorkbook(Workbook wb)
        {
            if (activeWorkbook == wb)
                return;
            activeWorkbook = wb;
            WorkbookActivate?.Invoke(wb);
        }

        internal void OnSheetActivate(Worksheet ws)
        {
            if (activeWorkbook == ws.Parent)
                SheetActivate?.Invoke(ws);
        }

        internal void OnSheetChange(Range target) => SheetChange?.Invoke(target.Worksheet, target);
    }

    public class Workbooks : IEnumerable<Workbook>
    {
        private readonly Application app;
        private readonly List<Workbook> list = new List<Workbook>();
        private int counter;

        internal Workbooks(Application app) { this.app = app; }

        public int Count => list.Count;
        public Workbook this[int Index] => Index >= 1 && Index <= list.Count ? list[Index - 1] : throw new COMException("Workbook index out of range.");

        /// <summary>Creates a workbook (BookN) with one sheet and makes it the active workbook.</summary>
        public Workbook Add()
        {
            // Each new workbook gets exactly one sheet; in Excel the count follows its
            // SheetsInNewWorkbook setting.
            var wb = new Workbook(app, "Book" + (++counter));
            list.Add(wb);
            wb.Activate();
            return wb;
        }

        public IEnumerator<Workbook> GetEnumerator() => ((IEnumerable<Workbook>)list.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Workbook
    {
        private Worksheet activeSheet;

        internal Workbook(Application app, string name)
        {
            Application = app;
            Name = name;
            Worksheets = new Sheets(this);
            Styles = new Styles();
            TableStyles = new TableStyles();
            Window = new Window(this);
            activeSheet = Worksheets.Create(0);
        }

        public Application Application { get; }
        public string Name { get; }
        public Sheets Worksheets { get; }
        public object ActiveSheet => activeSheet;
        public Styles Styles { get; }
        public TableStyles TableStyles { get; }
        internal Window Window { get; }

        /// <summary>Makes this the active workbook (raises Application.WorkbookActivate when it changes).</summary>
        public void Activate() => Application.ActivateWorkbook(this);

        internal void SetActiveSheet(Worksheet ws)
        {
            if (activeSheet == ws)
                return;
            activeSheet = ws;
            Application.OnSheetActivate(ws);
        }
    }

    public class Window
    {
        private readonly Workbook workbook;
        internal Window(Workbook workbook) { this.workbook = workbook; }
        public void Activate() => workbook.Activate();
    }

    /// <summary>A workbook's worksheets, in tab order.</summary>
    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly Workbook workbook;
        private readonly List<Worksheet> list = new List<Worksheet>();
        private int counter;

        internal Sheets(Workbook workbook) { this.workbook = workbook; }

        public int Count => list.Count;

        /// <summary>1-based position or sheet name.</summary>
        public Worksheet this[object Index]
        {
            get
            {
                Worksheet ws;
                if (Index is string name)
                    ws = list.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                else
                {
                    int i = A1.ToInt(Index);
                    ws = i >= 1 && i <= list.Count ? list[i - 1] : null;
                }
                return ws ?? throw new COMException("No sheet " + Index + " in workbook " + workbook.Name + ".");
            }
        }

        /// <summary>Inserts a new sheet (SheetN) before Before, after After, or else before the active
        /// sheet, and activates it.</summary>
        public Worksheet Add(object Before = null, object After = null)
        {
            // Excel's Sheets.Add also takes Count and Type; here exactly one worksheet is added.
            int at;
            if (Before is Worksheet b)
                at = IndexOfOwn(b);
            else if (After is Worksheet a)
                at = IndexOfOwn(a) + 1;
            else
                at = workbook.ActiveSheet is Worksheet active ? list.IndexOf(active) : list.Count;
            Worksheet ws = Create(at);
            ws.Activate();
            return ws;
        }

        internal Worksheet Create(int at)
        {
            string name;
            do name = "Sheet" + (++counter);
            while (list.Exists(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)));
            var ws = new Worksheet(workbook, name);
            list.Insert(at, ws);
            return ws;
        }

        internal int IndexOf(Worksheet ws) => list.IndexOf(ws);
        internal void Remove(Worksheet ws) => list.Remove(ws);

        private int IndexOfOwn(Worksheet ws)
        {
            int i = list.IndexOf(ws);
            return i >= 0 ? i : throw new COMException("The sheet " + ws.Name + " is not in workbook " + workbook.Name + ".");
        }

        public IEnumerator<Worksheet> GetEnumerator() => ((IEnumerable<Worksheet>)list.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        private static readonly Regex BadNameChars = new Regex(@"[\\/?*\[\]:]");
        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        private readonly List<ListObject> tables = new List<ListObject>();
        private string name;
        private Range selection;
        private bool deleted;

        internal Worksheet(Workbook parent, string name)
        {
            Parent = parent;
            this.name = name;
            Range = new RangeIndexer((cell1, cell2) => A1.Parse(this, cell1, cell2));
            ListObjects = new ListObjects(tables);
            CustomProperties = new CustomProperties();
        }

        public Workbook Parent { get; }

        /// <summary>1 to 31 characters, none of \ / ? * [ ] :, unique in the workbook.</summary>
        public string Name
        {
            get => name;
            set
            {
                // Excel also refuses the reserved name History, which this check lets through.
                if (string.IsNullOrEmpty(value) || value.Length > 31 || BadNameChars.IsMatch(value) || value.StartsWith("'") || value.EndsWith("'"))
                    throw new COMException("'" + value + "' is not a valid sheet name.");
                foreach (Worksheet ws in Parent.Worksheets)
                    if (ws != this && string.Equals(ws.Name, value, StringComparison.OrdinalIgnoreCase))
                        throw new COMException("A sheet named '" + value + "' already exists.");
                name = value;
            }
        }

        /// <summary>Range["B3"], Range["A1:C5"], Range["A1", "C5"] or Range[range1, range2].</summary>
        public RangeIndexer Range { get; }
        public ListObjects ListObjects { get; }
        public CustomProperties CustomProperties { get; }
        /// <summary>
        /// Always false here; in Excel it is true while the sheet is protected with its contents
        /// locked.
        /// </summary>
        public bool ProtectContents => false;

        /// <summary>The smallest block holding every cell with a value or format; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 0, c2 = 0;
                foreach (Cell c in cells.Values)
                {
                    if (c.IsEmpty)
                        continue;
                    r1 = Math.Min(r1, c.Row); c1 = Math.Min(c1, c.Column);
                    r2 = Math.Max(r2, c.Row); c2 = Math.Max(c2, c.Column);
                }
                return r2 == 0 ? new Range(this, 1, 1, 1, 1) : new Range(this, r1, c1, r2 - r1 + 1, c2 - c1 + 1);
            }
        }

        /// <summary>Makes this the active sheet of its workbook and that the active workbook.</summary>
        public void Activate()
        {
            if (deleted)
                throw new COMException("The sheet has been deleted.");
            Parent.Activate();
            Parent.SetActiveSheet(this);
        }

        /// <summary>
        /// Replace is ignored; in Excel, Replace false adds the sheet to the selected sheets
        /// instead of replacing them.
        /// </summary>
        public void Select(object Replace = null) => Activate();

        /// <summary>Removes the sheet (and its tables) from its workbook; the last sheet cannot go.</summary>
        public void Delete()
        {
            // No confirmation is asked; Excel may prompt before deleting a sheet unless
            // DisplayAlerts is false.
            Sheets sheets = Parent.Worksheets;
            int i = sheets.IndexOf(this);
            if (i < 0)
                throw new COMException("The sheet has been deleted.");
            if (sheets.Count == 1)
                throw new COMException("A workbook must contain at least one sheet.");
            sheets.Remove(this);
            deleted = true;
            tables.Clear();
            if (Parent.ActiveSheet == this)
                Parent.SetActiveSheet(sheets[Math.Min(i, sheets.Count - 1) + 1]);
        }

        internal Range ActiveCell => selection == null ? new Range(this, 1, 1, 1, 1) : new Range(this, selection.Row, selection.Column, 1, 1);

        internal void SetSelection(Range range)
        {
            Activate();
            selection = range;
        }

        // cell store: one Cell per position that was ever given a value or format

        private static long Key(int row, int column) => ((long)row << 16) | (uint)column;

        internal Cell Find(int row, int column) => cells.TryGetValue(Key(row, column), out Cell c) ? c : null;

        internal Cell Get(int row, int column)
        {
            long key = Key(row, column);
            if (!cells.TryGetValue(key, out Cell c))
                cells.Add(key, c = new Cell(row, column));
            return c;
        }

        internal void ClearArea(Range area)
        {
            var gone = new List<long>();
            foreach (KeyValuePair<long, Cell> kv in cells)
                if (area.Contains(kv.Value.Row, kv.Value.Column))
                    gone.Add(kv.Key);
            foreach (long key in gone)
                cells.Remove(key);
        }

        internal void Changed(Range range) => Parent.Application.OnSheetChange(range);

        internal ListObject TableAt(int row, int column) => tables.Find(t => t.Range.Contains(row, column));

        /// <summary>Makes a table over range (header row + data rows). Empty header cells become ColumnN
        /// and repeated headers get a number, as Excel does.</summary>
        internal ListObject AddTable(Range range, string tableName)
        {
            if (range.Worksheet != this)
                throw new COMException("The range is not on sheet " + name + ".");
            if (tables.Exists(t => t.Range.Overlaps(range)))
                throw new COMException("A table cannot overlap another table.");
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int c = 0; c < range.Columns.Count; c++)
            {
                Cell cell = Get(range.Row, range.Column + c);
                string header = Convert.ToString(cell.Value, CultureInfo.CurrentCulture);
                if (string.IsNullOrEmpty(header))
                    header = "Column" + (c + 1);
                string unique = header;
                for (int n = 2; !seen.Add(unique); n++)
                    unique = header + n;
                cell.Value = unique;
            }
            var table = new ListObject(this, range, tableName);
            tables.Add(table);
            Changed(range);
            return table;
        }

        internal void RemoveTable(ListObject table)
        {
            if (!tables.Remove(table))
                throw new COMException("The table has been deleted.");
            ClearArea(table.Range);
            Changed(table.Range);
        }
    }

    /// <summary>What one cell holds.</summary>
    internal sealed class Cell
    {
        public readonly int Row, Column;
        public object Value;
        public string NumberFormat;
        public XlHAlign? HorizontalAlignment;
        public string Style;
        public Cell(int row, int column) { Row = row; Column = column; }
        public bool IsEmpty => Value == null && NumberFormat == null && HorizontalAlignment == null && Style == null;
    }

    /// <summary>A worksheet's tables.</summary>
    public class ListObjects : IEnumerable<ListObject>
    {
        private readonly List<ListObject> tables;
        internal ListObjects(List<ListObject> tables) { this.tables = tables; }

        public int Count => tables.Count;
        public ListObject this[int Index] => Index >= 1 && Index <= tables.Count ? tables[Index - 1] : throw new COMException("Table index out of range.");

        public IEnumerator<ListObject> GetEnumerator() => ((IEnumerable<ListObject>)tables.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A table: a block of cells whose first row holds the column headers.</summary>
    public class ListObject
    {
        private readonly int row, column, rows, columns;
        private object tableStyle = "TableStyleMedium2";

        internal ListObject(Worksheet parent, Range range, string name)
        {
            Parent = parent;
            row = range.Row; column = range.Column;
            rows = range.Rows.Count; columns = range.Columns.Count;
            Name = name;
        }

        /// <summary>
        /// Any name is accepted; Excel refuses table names that contain spaces or are already used
        /// in the workbook.
        /// </summary>
        public string Name { get; set; }
        public string Comment { get; set; } = "";
        public Worksheet Parent { get; }
        /// <summary>
        /// The block is fixed when the table is made; Excel tables also grow, for example through
        /// ListObject.Resize or through rows typed just below them, which nothing here does.
        /// </summary>
        public Range Range => new Range(Parent, row, column, rows, columns);
        public Range HeaderRowRange => new Range(Parent, row, column, 1, columns);

        /// <summary>A table style name (see Workbook.TableStyles) or TableStyle.</summary>
        public object TableStyle
        {
            get => tableStyle;
            set => tableStyle = Parent.Parent.TableStyles[value is TableStyle ts ? ts.Name : value].Name;
        }

        /// <summary>Removes the table and clears its cells.</summary>
        public void Delete() => Parent.RemoveTable(this);
    }

    public class CustomProperties : IEnumerable<CustomProperty>
    {
        private readonly List<CustomProperty> list = new List<CustomProperty>();
        internal CustomProperties() { }

        public int Count => list.Count;

        public CustomProperty Add(string Name, object Value)
        {
            var p = new CustomProperty(Name, Value);
            list.Add(p);
            return p;
        }

        public IEnumerator<CustomProperty> GetEnumerator() => ((IEnumerable<CustomProperty>)list.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CustomProperty
    {
        internal CustomProperty(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public dynamic Value { get; set; }
    }

    /// <summary>A workbook's cell styles; "Normal" is built in.</summary>
    public class Styles
    {
        private readonly Dictionary<string, Style> styles = new Dictionary<string, Style>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Only Normal exists at first; Excel workbooks also hold built-in styles such as Good, Bad
        /// and Heading 1, which throw here. The indexer also takes only a name, where Excel accepts
        /// a 1-based position too.
        /// </summary>
        internal Styles() { Add("Normal"); }

        public int Count => styles.Count;

        /// <summary>Throws when there is no style of that name.</summary>
        public Style this[object Index] =>
            Index is string name && styles.TryGetValue(name, out Style s) ? s : throw new COMException("There is no style named '" + Index + "'.");

        /// <summary>
        /// Excel's Styles.Add also takes an optional BasedOn style; here a new style always starts
        /// from the defaults below.
        /// </summary>
        public Style Add(string Name)
        {
            if (string.IsNullOrEmpty(Name) || styles.ContainsKey(Name))
                throw new COMException("Cannot add a style named '" + Name + "'.");
            return styles[Name] = new Style(Name);
        }
    }

    public class Style
    {
        internal Style(string name) { Name = name; }
        public string Name { get; }
        public Interior Interior { get; } = new Interior(Colors.White);
        public Font Font { get; } = new Font();
        public XlHAlign HorizontalAlignment { get; set; } = XlHAlign.xlHAlignGeneral;
    }

    public class Interior
    {
        internal Interior(double color) { Color = color; }
        /// <summary>Colour as Excel keeps it: red + green * 256 + blue * 65536.</summary>
        public double Color { get; set; }
    }

    public class Font
    {
        public bool Bold { get; set; }
    }

    /// <summary>The built-in table styles TableStyleLight1-21, TableStyleMedium1-28 and
    /// TableStyleDark1-11, coloured from the Office theme (dark 1 and accents 1-6, in turn).</summary>
    public class TableStyles
    {
        private static readonly Regex BuiltIn = new Regex(@"^TableStyle(Light|Medium|Dark)([0-9]{1,2})$", RegexOptions.IgnoreCase);
        private static readonly int[] Theme =
        {
            Colors.Rgb(0, 0, 0), Colors.Rgb(68, 114, 196), Colors.Rgb(237, 125, 49), Colors.Rgb(165, 165, 165),
            Colors.Rgb(255, 192, 0), Colors.Rgb(91, 155, 213), Colors.Rgb(112, 173, 71)
        };
        private readonly Dictionary<string, TableStyle> made = new Dictionary<string, TableStyle>(StringComparer.OrdinalIgnoreCase);
        internal TableStyles() { }

        /// <summary>Throws when there is no table style of that name.</summary>
        public TableStyle this[object Index]
        {
            get
            {
                // Lookup is by name only: a number gives the empty name and throws, where Excel
                // accepts a position, and no custom table styles can be added.
                string name = Index as string ?? "";
                if (made.TryGetValue(name, out TableStyle style))
                    return style;
                Match m = BuiltIn.Match(name);
                string kind = m.Success ? CultureInfo.InvariantCulture.TextInfo.ToTitleCase(m.Groups[1].Value.ToLowerInvariant()) : "";
                int n = m.Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
                int last = kind == "Light" ? 21 : kind == "Medium" ? 28 : kind == "Dark" ? 11 : 0;
                if (n < 1 || n > last)
                    throw new COMException("There is no table style named '" + Index + "'.");
                return made[name] = new TableStyle("TableStyle" + kind + n, Theme[(n - 1) % Theme.Length], kind == "Dark");
            }
        }
    }

    public class TableStyle
    {
        internal TableStyle(string name, int baseRgb, bool dark)
        {
            Name = name;
            TableStyleElements = new TableStyleElements(baseRgb, dark);
        }
        public string Name { get; }
        public TableStyleElements TableStyleElements { get; }
    }

    public class TableStyleElements
    {
        private readonly int baseRgb;
        private readonly bool dark;
        private readonly Dictionary<XlTableStyleElementType, TableStyleElement> made = new Dictionary<XlTableStyleElementType, TableStyleElement>();

        internal TableStyleElements(int baseRgb, bool dark) { this.baseRgb = baseRgb; this.dark = dark; }

        /// <summary>Header and total rows take the style's colour, first stripes a tint of it (a shade in
        /// dark styles), the rest white (dark styles: a deeper shade).</summary>
        public TableStyleElement this[XlTableStyleElementType Index]
        {
            get
            {
                if (made.TryGetValue(Index, out TableStyleElement e))
                    return e;
                int rgb;
                switch (Index)
                {
                    case XlTableStyleElementType.xlHeaderRow:
                    case XlTableStyleElementType.xlTotalRow:
                        rgb = baseRgb; break;
                    case XlTableStyleElementType.xlRowStripe1:
                    case XlTableStyleElementType.xlColumnStripe1:
                        rgb = Colors.Tint(baseRgb, dark ? -0.25 : 0.8); break;
                    default:
                        rgb = dark ? Colors.Tint(baseRgb, -0.5) : Colors.Rgb(255, 255, 255); break;
                }
                // Each element carries only a fill colour; Excel's table style elements also have
                // fonts and borders.
                return made[Index] = new TableStyleElement(Colors.ToExcel(rgb));
            }
        }
    }

    public class TableStyleElement
    {
        internal TableStyleElement(double color) { Interior = new Interior(color); }
        public Interior Interior { get; }
    }

    internal static class Colors
    {
        public static readonly double White = ToExcel(Rgb(255, 255, 255));
        public static int Rgb(int r, int g, int b) => (r << 16) | (g << 8) | b;
        public static double ToExcel(int rgb) => ((rgb >> 16) & 255) + ((rgb >> 8) & 255) * 256 + (rgb & 255) * 65536;

        /// <summary>t &gt; 0 moves each channel that far toward white, t &lt; 0 toward black.</summary>
        public static int Tint(int rgb, double t)
        {
            int Channel(int c) => (int)Math.Round(t >= 0 ? c + (255 - c) * t : c * (1 + t));
            return Rgb(Channel((rgb >> 16) & 255), Channel((rgb >> 8) & 255), Channel(rgb & 255));
        }
    }
}
