// Stand-in for Excel's automation object (ProgID "Excel.Application"), which these machines lack.
// It reads real .xlsx files through ClosedXML and offers only the members that the add-in calls
// by late binding. On Mono, Interaction.CreateObject("Excel.Application") creates the class below
// because of its ProgId attribute.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Excel
{
    [ProgId("Excel.Application")]
    public sealed class Application
    {
        /// <summary>
        /// Neither property does anything in this stub; in Excel, Visible shows or hides the
        /// application window and DisplayAlerts decides whether prompts appear.
        /// </summary>
        public bool DisplayAlerts { get; set; } = true;
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() => Workbooks.CloseAll();
    }

    public sealed class Workbooks
    {
        private readonly List<Workbook> _open = new List<Workbook>();

        public Workbook Open(string filename) => Open(filename, false, false);

        /// <summary>
        /// updateLinks and readOnly are ignored and the file is always read through a stream; Excel
        /// honours both arguments.
        /// </summary>
        public Workbook Open(string filename, object updateLinks, object readOnly)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var workbook = new Workbook(new XLWorkbook(stream), _open);
                _open.Add(workbook);
                return workbook;
            }
        }

        internal void CloseAll()
        {
            foreach (Workbook workbook in _open.ToArray())
            {
                workbook.Close(false);
            }
        }
    }

    public sealed class Workbook
    {
        private readonly XLWorkbook _workbook;
        private readonly List<Workbook> _owner;

        internal Workbook(XLWorkbook workbook, List<Workbook> owner)
        {
            _workbook = workbook;
            _owner = owner;
        }

        public Sheets Worksheets => new Sheets(_workbook);
        public Sheets Sheets => new Sheets(_workbook);

        /// <summary>The file is only read, so nothing is ever saved.</summary>
        public void Close(object saveChanges)
        {
            // saveChanges is ignored; Excel saves the workbook when it is true.
            _owner.Remove(this);
            _workbook.Dispose();
        }
    }

    public sealed class Sheets
    {
        private readonly XLWorkbook _workbook;

        internal Sheets(XLWorkbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _workbook.Worksheets.Count;

        public Worksheet this[int index] => new Worksheet(_workbook.Worksheet(index));

        public Worksheet this[string name] => _workbook.TryGetWorksheet(name, out IXLWorksheet sheet)
            ? new Worksheet(sheet)
            : throw new ArgumentException("No worksheet named " + name);
    }

    public sealed class Worksheet
    {
        private const int SheetRows = 1048576;
        private const int SheetColumns = 16384;
        private readonly IXLWorksheet _sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string Name => _sheet.Name;

        /// <summary>From the first to the last cell with content; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                IXLRange used = _sheet.RangeUsed();
                return used == null ? new Range(_sheet, 1, 1, 1, 1) : Range.Of(_sheet, used);
            }
        }

        [IndexerName("Range")]
        public Range this[string address] => Range.Of(_sheet, _sheet.Range(address));

        public Range Cells => new Range(_sheet, 1, 1, SheetRows, SheetColumns);
        public Range Rows => new Range(_sheet, 1, 1, SheetRows, SheetColumns, RangeKind.Rows);
    }

    internal enum RangeKind
    {
        Cells,
        Rows,
        Columns
    }

    public sealed class Range
    {
        private const int XlUp = -4162;
        private readonly IXLWorksheet _sheet;
        private readonly int _lastRow;
        private readonly int _lastColumn;
        private readonly RangeKind _kind;

        internal Range(IXLWorksheet sheet, int row, int column, int lastRow, int lastColumn, RangeKind kind = RangeKind.Cells)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            _lastRow = lastRow;
            _lastColumn = lastColumn;
            _kind = kind;
        }

        internal static Range Of(IXLWorksheet sheet, IXLRange range) => new Range(
            sheet,
            range.RangeAddress.FirstAddress.RowNumber,
            range.RangeAddress.FirstAddress.ColumnNumber,
            range.RangeAddress.LastAddress.RowNumber,
            range.RangeAddress.LastAddress.ColumnNumber);

        public int Row { get; }
        public int Column { get; }

        private int RowCount => _lastRow - Row + 1;
        private int ColumnCount => _lastColumn - Column + 1;

        public Range Rows => new Range(_sheet, Row, Column, _lastRow, _lastColumn, RangeKind.Rows);
        public Range Columns => new Range(_sheet, Row, Column, _lastRow, _lastColumn, RangeKind.Columns);
        public Range Cells => new Range(_sheet, Row, Column, _lastRow, _lastColumn);

        public int Count => _kind == RangeKind.Rows ? RowCount : _kind == RangeKind.Columns ? ColumnCount : RowCount * ColumnCount;

        /// <summary>The n-th row, column or cell (row by row), 1-based.</summary>
        public Range this[int index]
        {
            get
            {
                switch (_kind)
                {
                    case RangeKind.Rows:
                        return new Range(_sheet, Row + index - 1, Column, Row + index - 1, _lastColumn);
                    case RangeKind.Columns:
                        return new Range(_sheet, Row, Column + index - 1, _lastRow, Column + index - 1);
                    default:
                        return this[(index - 1) / ColumnCount + 1, (index - 1) % ColumnCount + 1];
                }
            }
        }

        /// <summary>A cell relative to the range's first cell.</summary>
        public Range this[int row, int column] => new Range(_sheet, Row + row - 1, Column + column - 1, Row + row - 1, Column + column - 1);

        private IXLCell FirstCell => _sheet.Cell(Row, Column);

        public object Value2 => Values(dates: false);

        public object Value => Values(dates: true);

        public string Text => FirstCell.GetFormattedString();

        public bool MergeCells => FirstCell.IsMerged();

        public Range MergeArea
        {
            get
            {
                IXLRange merged = FirstCell.MergedRange();
                return merged == null ? new Range(_sheet, Row, Column, Row, Column) : Of(_sheet, merged);
            }
        }

        /// <summary>Width in points: a character is 7 pixels, with 5 pixels of padding.</summary>
        public double Width
        {
            get
            {
                double pixels = 0;
                for (int column = Column; column <= _lastColumn; column++)
                {
                    pixels += Math.Truncate(_sheet.Column(column).Width * 7 + 5);
                }

                return pixels * 0.75;
            }
        }

        /// <summary>Ctrl+Up from the first cell: the edge of the filled block, or the next filled cell above.</summary>
        public Range End(int direction)
        {
            // Any direction other than xlUp throws; Excel also moves down, left and right.
            if (direction != XlUp)
            {
                throw new ArgumentException("Only xlUp is supported.");
            }

            var filled = new HashSet<int>(_sheet.Column(Column).CellsUsed().Select(c => c.Address.RowNumber));
            int row = Row;
            if (row > 1 && filled.Contains(row) && filled.Contains(row - 1))
            {
                while (row > 1 && filled.Contains(row - 1))
                {
                    row--;
                }
            }
            else if (row > 1)
            {
                row--;
                int above = filled.Where(r => r <= row).DefaultIfEmpty(1).Max();
                row = above;
            }

            return new Range(_sheet, row, Column, row, Column);
        }

        private object Values(bool dates)
        {
            if (RowCount == 1 && ColumnCount == 1)
            {
                return CellValue(FirstCell, dates);
            }

            var values = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
            for (int r = 1; r <= RowCount; r++)
            {
                for (int c = 1; c <= ColumnCount; c++)
                {
                    values[r, c] = CellValue(_sheet.Cell(Row + r - 1, Column + c - 1), dates);
                }
            }

            return values;
        }

        private static object CellValue(IXLCell cell, bool dates)
        {
            XLCellValue value = cell.Value;
            switch (value.Type)
            {
                case XLDataType.Blank:
                    return null;
                case XLDataType.Boolean:
                    return value.GetBoolean();
                case XLDataType.Number:
                    return value.GetNumber();
                case XLDataType.DateTime:
                    return dates ? (object)value.GetDateTime() : value.GetDateTime().ToOADate();
                case XLDataType.TimeSpan:
                    return value.GetTimeSpan().TotalDays;
                default:
                    return value.ToString();
            }
        }
    }
}
