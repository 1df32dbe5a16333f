// Stand-in for Excel's Range (Microsoft.Office.Interop.Excel): a rectangular block of cells on an
// in-memory worksheet, with A1-style addresses, Offset/Resize/Cells arithmetic (1-based, relative),
// values as single objects or 1-based object[,] arrays, and per-cell number format, alignment and style.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>An indexed property: Worksheet.Range[..], Range.Offset[..], Range.Resize[..].</summary>
    public sealed class RangeIndexer
    {
        private readonly Func<object, object, Range> get;
        internal RangeIndexer(Func<object, object, Range> get) { this.get = get; }
        public Range this[object Index1, object Index2 = null] => get(Index1, Index2);
    }

    public class Range
    {
        public const int MaxRows = 1048576, MaxColumns = 16384;

        /// <summary>What Count, the one-argument indexer and Value2 count in: cells, rows or columns.</summary>
        internal enum Kind { Cells, Rows, Columns }

        private readonly int row, column, rows, columns;
        private readonly Kind kind;

        internal Range(Worksheet worksheet, int row, int column, int rows, int columns, Kind kind = Kind.Cells)
        {
            if (rows < 1 || columns < 1 || row < 1 || column < 1 || row + rows - 1 > MaxRows || column + columns - 1 > MaxColumns)
                throw new COMException("The range is outside the worksheet.");
            Worksheet = worksheet;
            this.row = row; this.column = column; this.rows = rows; this.columns = columns;
            this.kind = kind;
        }

        public Worksheet Worksheet { get; }
        /// <summary>Row number of the first cell.</summary>
        public int Row => row;
        /// <summary>Column number of the first cell.</summary>
        public int Column => column;
        public int Count => kind == Kind.Rows ? rows : kind == Kind.Columns ? columns : rows * columns;
        /// <summary>Absolute A1 address, e.g. $B$3 or $A$1:$C$5.</summary>
        public string Address => A1.Format(row, column) + (rows == 1 && columns == 1 ? "" : ":" + A1.Format(row + rows - 1, column + columns - 1));

        public Range Cells => new Range(Worksheet, row, column, rows, columns);
        public Range Rows => new Range(Worksheet, row, column, rows, columns, Kind.Rows);
        public Range Columns => new Range(Worksheet, row, column, rows, columns, Kind.Columns);

        /// <summary>[row, column]: the cell at that 1-based position relative to the first cell (it may lie
        /// outside the range). [i]: the i-th cell counting left to right, then down; on Rows the i-th row,
        /// on Columns the i-th column.</summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int i = A1.ToInt(RowIndex);
                if (!A1.IsMissing(ColumnIndex))
                    return new Range(Worksheet, row + i - 1, column + A1.ToInt(ColumnIndex) - 1, 1, 1);
                if (kind == Kind.Rows)
                    return new Range(Worksheet, row + i - 1, column, 1, columns);
                if (kind == Kind.Columns)
                    return new Range(Worksheet, row, column + i - 1, rows, 1);
                return new Range(Worksheet, row + (i - 1) / columns, column + (i - 1) % columns, 1, 1);
            }
        }

        /// <summary>Offset[rows, columns] (columns may be left out): the same-sized block moved; throws
        /// when it would leave the sheet.</summary>
        public RangeIndexer Offset => new RangeIndexer((r, c) =>
            new Range(Worksheet, row + A1.ToInt(r, 0), column + A1.ToInt(c, 0), rows, columns));

        /// <summary>Resize[rows, columns]: the block of that size starting at the same cell.</summary>
        public RangeIndexer Resize => new RangeIndexer((r, c) =>
            new Range(Worksheet, row, column, A1.ToInt(r, rows), A1.ToInt(c, columns)));

        /// <summary>One cell: its value (dates as OLE Automation numbers). Several: object[rows, columns],
        /// 1-based. Setting an array writes the part that overlaps the range; anything else goes into every
        /// cell.</summary>
        public object Value2 { get => Read(true); set => Write(value); }

        /// <summary>Like Value2, but dates come back as DateTime.</summary>
        public object Value { get => Read(false); set => Write(value); }

        /// <summary>Get: the first cell's ("General" when unset). Set: every cell.</summary>
        public string NumberFormat
        {
            get => Worksheet.Find(row, column)?.NumberFormat ?? "General";
            set { foreach (Cell c in EachCell()) c.NumberFormat = value; }
        }

        /// <summary>Get: the first cell's. Set: every cell.</summary>
        public XlHAlign HorizontalAlignment
        {
            get => Worksheet.Find(row, column)?.HorizontalAlignment ?? XlHAlign.xlHAlignGeneral;
            set { foreach (Cell c in EachCell()) c.HorizontalAlignment = value; }
        }

        /// <summary>Get: the first cell's Style. Set: a style name or Style of the workbook (throws when it
        /// has none of that name).</summary>
        public object Style
        {
            get => Worksheet.Parent.Styles[Worksheet.Find(row, column)?.Style ?? "Normal"];
            set
            {
                string name = Worksheet.Parent.Styles[value is Style s ? s.Name : value].Name;
                foreach (Cell c in EachCell()) c.Style = name;
            }
        }

        /// <summary>The table covering the first cell, or null.</summary>
        public ListObject ListObject => Worksheet.TableAt(row, column);

        /// <summary>Removes values and formats.</summary>
        public void Clear()
        {
            Worksheet.ClearArea(this);
            Worksheet.Changed(this);
        }

        /// <summary>Column widths are not kept by this stand-in: nothing to do.</summary>
        public void AutoFit() { }

        /// <summary>Activates the sheet and makes this its selection (its first cell the active cell).</summary>
        public void Select() => Worksheet.SetSelection(Cells);

        internal bool Contains(int r, int c) => r >= row && r < row + rows && c >= column && c < column + columns;

        internal bool Overlaps(Range other) =>
            other.Worksheet == Worksheet && other.row < row + rows && row < other.row + other.rows
            && other.column < column + columns && column < other.column + other.columns;

        private System.Collections.Generic.IEnumerable<Cell> EachCell()
        {
            for (int r = row; r < row + rows; r++)
                for (int c = column; c < column + columns; c++)
                    yield return Worksheet.Get(r, c);
        }

        private object Read(bool value2)
        {
            object Get(int r, int c)
            {
                object v = Worksheet.Find(r, c)?.Value;
                return value2 && v is DateTime d ? d.ToOADate() : v;
            }
            if (rows == 1 && columns == 1)
                return Get(row, column);
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { rows, columns }, new[] { 1, 1 });
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    values[r + 1, c + 1] = Get(row + r, column + c);
            return values;
        }

        private void Write(object value)
        {
            if (value is Array array && array.Rank == 2)
            {
                int lb0 = array.GetLowerBound(0), lb1 = array.GetLowerBound(1);
                int n = Math.Min(rows, array.GetLength(0)), m = Math.Min(columns, array.GetLength(1));
                for (int r = 0; r < n; r++)
                    for (int c = 0; c < m; c++)
                        SetValue(row + r, column + c, array.GetValue(lb0 + r, lb1 + c));
            }
            else
            {
                for (int r = row; r < row + rows; r++)
                    for (int c = column; c < column + columns; c++)
                        SetValue(r, c, value);
            }
            Worksheet.Changed(this);
        }

        /// <summary>Numbers are kept as double, an empty string as an empty cell.</summary>
        private void SetValue(int r, int c, object value)
        {
            switch (value)
            {
                case string s when s.Length == 0:
                    value = null; break;
                case sbyte or byte or short or ushort or int or uint or long or ulong or float or decimal:
                    value = Convert.ToDouble(value); break;
            }
            if (value != null)
                Worksheet.Get(r, c).Value = value;
            else if (Worksheet.Find(r, c) is Cell cell)
                cell.Value = null;
        }
    }

    /// <summary>A1-style addresses and index arguments.</summary>
    internal static class A1
    {
        private static readonly Regex CellRef = new Regex(@"^\$?([A-Za-z]{1,3})\$?([0-9]{1,7})$");

        public static bool IsMissing(object o) => o == null || o is Missing;

        public static int ToInt(object o, int ifMissing = 0)
        {
            if (IsMissing(o))
                return ifMissing;
            try { return Convert.ToInt32(o); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            { throw new COMException("'" + o + "' is not a valid index."); }
        }

        /// <summary>Cell1 and Cell2 are addresses ("B3", "A1:C5", "$A$1") or Ranges of this sheet; with
        /// both, the block spanning them.</summary>
        public static Range Parse(Worksheet ws, object cell1, object cell2)
        {
            Range a = Area(ws, cell1);
            if (IsMissing(cell2))
                return a;
            Range b = Area(ws, cell2);
            int r = Math.Min(a.Row, b.Row), c = Math.Min(a.Column, b.Column);
            int r2 = Math.Max(a.Row + a.Rows.Count, b.Row + b.Rows.Count), c2 = Math.Max(a.Column + a.Columns.Count, b.Column + b.Columns.Count);
            return new Range(ws, r, c, r2 - r, c2 - c);
        }

        private static Range Area(Worksheet ws, object cell)
        {
            if (cell is Range range)
                return range.Worksheet == ws ? range : throw new COMException("The range is on another sheet.");
            string[] parts = (cell as string ?? "").Split(':');
            if (parts.Length > 2)
                throw new COMException("'" + cell + "' is not a valid address.");
            (int r1, int c1) = Cell(parts[0]);
            (int r2, int c2) = parts.Length == 2 ? Cell(parts[1]) : (r1, c1);
            return new Range(ws, Math.Min(r1, r2), Math.Min(c1, c2), Math.Abs(r2 - r1) + 1, Math.Abs(c2 - c1) + 1);
        }

        private static (int row, int column) Cell(string address)
        {
            Match m = CellRef.Match(address);
            if (!m.Success)
                throw new COMException("'" + address + "' is not a valid cell address.");
            int column = 0;
            foreach (char ch in m.Groups[1].Value.ToUpperInvariant())
                column = column * 26 + (ch - 'A' + 1);
            return (int.Parse(m.Groups[2].Value), column);
        }

        public static string Format(int row, int column)
        {
            string letters = "";
            for (int c = column; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return "$" + letters + "$" + row;
        }
    }
}
