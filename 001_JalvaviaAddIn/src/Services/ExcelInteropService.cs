/*
 * Reads sheet names and cell text from Excel workbooks through late-bound COM automation: no
 * interop assembly is referenced, and every property and method is reached by name with
 * InvokeMember. Each public reader starts its own hidden Excel instance and opens the workbook
 * read-only. Its finally block releases the COM objects it fetched, closes the workbook without
 * saving and quits Excel, in that order. ReadTable and ReadUsedRangeRows first call
 * GetEffectiveRangeInfo, which runs a whole Excel session of its own to resolve the address, then
 * open the file a second time to read cells. ReadTable returns the grid flipped bottom-to-top with
 * merge spans, column widths and per-row line counts; ReadUsedRangeRows returns plain
 * top-to-bottom rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Jalvavia.AddIn.Models;

namespace Jalvavia.AddIn.Services
{
    /// <summary>
    /// Holds no fields, so calls share nothing but the file on disk; each method builds and tears
    /// down its own Excel objects.
    /// </summary>
    public sealed class ExcelInteropService
    {
        /// <summary>
        /// Lists worksheet names in the order of Excel's Worksheets collection, which does not
        /// include chart sheets. If OpenWorkbook throws, the finally block still shuts Excel down.
        /// </summary>
        public List<string> GetSheetNames(string excelPath)
        {
            using (PerformanceTrace.Measure("ExcelInterop", nameof(GetSheetNames), thresholdMs: 5))
            {
            var result = new List<string>();
            // Declared outside try so the finally block can clean up whatever existed before a
            // failure; SafeReleaseCom and the close and quit helpers skip null.
            object excel = null, workbook = null, worksheets = null;

            try
            {
                excel = CreateExcelApp();
                workbook = OpenWorkbook(excel, excelPath);

                worksheets = workbook.GetType().InvokeMember(
                    "Worksheets",
                    BindingFlags.GetProperty,
                    null,
                    workbook,
                    null);

                int count = (int)worksheets.GetType().InvokeMember(
                    "Count",
                    BindingFlags.GetProperty,
                    null,
                    worksheets,
                    null);

                // Excel collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= count; i++)
                {
                    object sheet = null;
                    try
                    {
                        sheet = worksheets.GetType().InvokeMember(
                            "Item",
                            BindingFlags.GetProperty,
                            null,
                            worksheets,
                            new object[] { i });

                        string name = (string)sheet.GetType().InvokeMember(
                            "Name",
                            BindingFlags.GetProperty,
                            null,
                            sheet,
                            null);

                        result.Add(name);
                    }
                    finally
                    {
                        // Each sheet is released as soon as its name is read, so wrappers do not
                        // pile up until the end of the loop.
                        SafeReleaseCom(sheet);
                    }
                }
            }
            finally
            {
                // Child objects go first, then the workbook, then the application, so nothing
                // still points into the instance that Quit ends.
                SafeReleaseCom(worksheets);
                SafeCloseWorkbook(workbook);
                SafeQuitExcel(excel);
            }

            return result;
            }
        }

        /// <summary>
        /// Builds an ExcelTableData for one sheet range. Size and address come from
        /// GetEffectiveRangeInfo, then each cell is read by its own COM call. Index 0 of Values is
        /// the bottom row of the range. A merged block writes its text at a single entry and is
        /// listed in Merges.
        /// </summary>
        public ExcelTableData ReadTable(string path, string sheetName, string rangeAddress)
        {
            using (PerformanceTrace.Measure("ExcelInterop", nameof(ReadTable), thresholdMs: 5))
            {
            RangeInfo info = GetEffectiveRangeInfo(path, sheetName, rangeAddress);

            var data = new ExcelTableData
            {
                RangeInfo = info
            };

            // Sized before the early return, so an empty or unresolved range still yields an array
            // with a zero-length dimension rather than null.
            data.Values = new string[
                Math.Max(info.RowCount, 0),
                Math.Max(info.ColCount, 0)
            ];

            // A missing file, an empty sheet or an unresolved address ends here without starting a
            // second Excel session.
            if (info.RowCount <= 0 || info.ColCount <= 0 || string.IsNullOrWhiteSpace(info.Address))
                return data;

            object excel = null, workbook = null, sheet = null, range = null;

            try
            {
                excel = CreateExcelApp();
                workbook = OpenWorkbook(excel, path);
                sheet = GetWorksheet(workbook, sheetName);
                range = GetRange(sheet, info.Address);

                // Rows and columns are counted again from the live range, while Values was sized
                // from info, so both must describe the same address. StartRow and StartCol are
                // absolute sheet coordinates, used below to turn a merge area's position into
                // range-relative indices.
                int rows = GetCount(range, "Rows");
                int cols = GetCount(range, "Columns");
                int startRow = GetInt(range, "Row");
                int startCol = GetInt(range, "Column");
                // One zero per range row; each slot holds the largest line count written into that
                // target row.
                data.RowLineCounts = new List<int>(new int[rows]);

                // Widths are collected left to right before the cell pass, and any width under 1
                // is raised to 1.
                for (int c = 1; c <= cols; c++)
                {
                    object column = null;
                    object columnItem = null;

                    try
                    {
                        columnItem = range.GetType().InvokeMember(
                            "Columns",
                            BindingFlags.GetProperty,
                            null,
                            range,
                            null);

                        column = columnItem.GetType().InvokeMember(
                            "Item",
                            BindingFlags.GetProperty,
                            null,
                            columnItem,
                            new object[] { c });

                        data.SourceColumnWidths.Add(
                            Math.Max(1.0, GetDouble(column, "Width")));
                    }
                    finally
                    {
                        SafeReleaseCom(column);
                        SafeReleaseCom(columnItem);
                    }
                }

                for (int r = 1; r <= rows; r++)
                {
                    for (int c = 1; c <= cols; c++)
                    {
                        object cell = null;

                        try
                        {
                            cell = GetCell(range, r, c);
                            string text = NormalizeCellText(ReadCellText(cell));
                            // With rows = 3, sheet row r = 1 lands at index 2 and r = 3 at index
                            // 0.
                            int targetRow = rows - r; // переворачиваем по вертикали

                            // Every cell inside a merged block reports MergeCells as true and
                            // takes this branch, but only the block's top-left cell writes
                            // anything.
                            bool isMerged = GetBool(cell, "MergeCells");

                            if (isMerged)
                            {
                                object mergeArea = null;

                                try
                                {
                                    mergeArea = cell.GetType().InvokeMember(
                                        "MergeArea",
                                        BindingFlags.GetProperty,
                                        null,
                                        cell,
                                        null);

                                    int mergeStartRow = GetInt(mergeArea, "Row");
                                    int mergeStartCol = GetInt(mergeArea, "Column");
                                    int mergeRows = GetCount(mergeArea, "Rows");
                                    int mergeCols = GetCount(mergeArea, "Columns");

                                    // Example: a range starting at sheet row 4 and a merge area at
                                    // sheet row 5 give relStartRow = 5 - 4 + 1 = 2.
                                    int relStartRow = mergeStartRow - startRow + 1;
                                    int relStartCol = mergeStartCol - startCol + 1;

                                    // Only the merge's top-left cell records the block; the other
                                    // cells are passed over and their Values entries stay null. A
                                    // merge whose top-left lies above or left of the range never
                                    // matches here, so it is not recorded.
                                    if (r == relStartRow && c == relStartCol)
                                    {
                                        // A merge that runs past the range's last row or column
                                        // is cut at the range's edge.
                                        mergeRows = Math.Min(mergeRows, rows - relStartRow + 1);
                                        mergeCols = Math.Min(mergeCols, cols - relStartCol + 1);

                                        // After the flip, the block's lowest target index becomes
                                        // its anchor. Example: rows = 5, relStartRow = 2 and
                                        // mergeRows = 2 cover sheet rows 2 and 3, which map to
                                        // targets 3 and 2, so targetStartRow = 5 - 2 - 2 + 1 = 2.
                                        // Columns keep their order and only shift to zero-based.
                                        int targetStartRow = rows - relStartRow - mergeRows + 1;
                                        int targetStartCol = relStartCol - 1;

                                        data.Values[targetStartRow, targetStartCol] = text;
                                        // The merged text's line count is charged to the anchor
                                        // row alone, even when the block spans several rows.
                                        data.RowLineCounts[targetStartRow] = Math.Max(
                                            data.RowLineCounts[targetStartRow],
                                            CountTextLines(text));

                                        data.Merges.Add(new MergeCell(
                                            targetStartRow,
                                            targetStartCol,
                                            mergeRows,
                                            mergeCols));
                                    }
                                }
                                finally
                                {
                                    SafeReleaseCom(mergeArea);
                                }
                            }
                            else
                            {
                                // Plain cells go to the flipped row and the zero-based column.
                                data.Values[targetRow, c - 1] = text;
                                data.RowLineCounts[targetRow] = Math.Max(
                                    data.RowLineCounts[targetRow],
                                    CountTextLines(text));
                            }
                        }
                        finally
                        {
                            // Released every iteration, so at most one cell wrapper is alive at a
                            // time.
                            SafeReleaseCom(cell);
                        }
                    }
                }
            }
            finally
            {
                // Same teardown order as the other readers: range, sheet, workbook, application.
                SafeReleaseCom(range);
                SafeReleaseCom(sheet);
                SafeCloseWorkbook(workbook);
                SafeQuitExcel(excel);
            }

            return data;
            }
        }

        /// <summary>
        /// Returns the size, A1 address and absolute top-left row and column of the cells a read
        /// will cover. A missing file returns a new RangeInfo without starting Excel. An explicit
        /// address is taken as Excel resolves it, empty cells included. AUTO or a blank address
        /// starts from UsedRange and cuts trailing rows and columns that hold no content, but keeps
        /// the used range's top-left corner even when its leading rows or columns are empty.
        /// </summary>
        public RangeInfo GetEffectiveRangeInfo(string path, string sheetName, string rangeAddress)
        {
            using (PerformanceTrace.Measure("ExcelInterop", nameof(GetEffectiveRangeInfo), thresholdMs: 5))
            {
            var info = new RangeInfo();

            if (!File.Exists(path))
                return info;

            object excel = null, workbook = null, sheet = null, range = null;

            try
            {
                excel = CreateExcelApp();
                workbook = OpenWorkbook(excel, path);
                sheet = GetWorksheet(workbook, sheetName);

                string normalized = NormalizeRangeAddress(rangeAddress);

                if (!string.Equals(normalized, "AUTO", StringComparison.OrdinalIgnoreCase))
                {
                    // Excel parses the address here; an address it rejects raises from
                    // InvokeMember, and the finally block still shuts Excel down.
                    range = GetRange(sheet, normalized);

                    info.RowCount = GetCount(range, "Rows");
                    info.ColCount = GetCount(range, "Columns");
                    info.Address = normalized;
                    info.StartRow = GetInt(range, "Row");
                    info.StartCol = GetInt(range, "Column");
                    return info;
                }

                // UsedRange can include cells that carry only formatting, which is why its
                // trailing rows and columns are rescanned below.
                range = sheet.GetType().InvokeMember(
                    "UsedRange",
                    BindingFlags.GetProperty,
                    null,
                    sheet,
                    null);

                int usedRowCount = GetCount(range, "Rows");
                int usedColCount = GetCount(range, "Columns");
                int startRow = GetInt(range, "Row");
                int startCol = GetInt(range, "Column");

                object valuesObj = null;
                int contentRowCount = 0;
                int contentColCount = 0;

                try
                {
                    // Value2 is fetched for the whole range in one call and arrives as a 1-based
                    // object[,] for a multi-cell range, so the scans below need no further COM
                    // calls.
                    valuesObj = range.GetType().InvokeMember(
                        "Value2",
                        BindingFlags.GetProperty,
                        null,
                        range,
                        null);

                    // A one-cell range yields a single value instead of an array, so it is checked
                    // on its own; an empty single cell means the sheet has no content.
                    if (usedRowCount == 1 && usedColCount == 1)
                    {
                        if (!CellValueHasContent(valuesObj))
                            return info;

                        contentRowCount = 1;
                        contentColCount = 1;
                    }
                    else if (valuesObj is object[,] values)
                    {
                        // Scans from the last row upward and stops at the first row holding any
                        // non-blank cell; that 1-based index is the number of rows kept.
                        for (int r = usedRowCount; r >= 1; r--)
                        {
                            bool rowHasContent = false;
                            for (int c = 1; c <= usedColCount; c++)
                            {
                                if (CellValueHasContent(values[r, c]))
                                {
                                    rowHasContent = true;
                                    break;
                                }
                            }

                            if (rowHasContent)
                            {
                                contentRowCount = r;
                                break;
                            }
                        }

                        // Same scan for columns, from right to left; the kept count is the last
                        // column with content.
                        for (int c = usedColCount; c >= 1; c--)
                        {
                            bool colHasContent = false;
                            for (int r = 1; r <= usedRowCount; r++)
                            {
                                if (CellValueHasContent(values[r, c]))
                                {
                                    colHasContent = true;
                                    break;
                                }
                            }

                            if (colHasContent)
                            {
                                contentColCount = c;
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    // Guarded by IsComObject, so a plain array or scalar is left untouched.
                    SafeReleaseCom(valuesObj);
                }

                // If Value2 was neither a scalar for a 1x1 range nor an object[,], both counts
                // stay 0 and the empty info is returned.
                if (contentRowCount <= 0 || contentColCount <= 0)
                    return info;

                // Example: a used range starting at B2 (row 2, column 2) with last content at
                // relative row 6 and column 3 gives endRow 7 and endCol 4, so the address is
                // B2:D7.
                int endRow = startRow + contentRowCount - 1;
                int endCol = startCol + contentColCount - 1;

                string topLeft = BuildA1Address(startRow, startCol);
                string bottomRight = BuildA1Address(endRow, endCol);

                info.RowCount = contentRowCount;
                info.ColCount = contentColCount;
                info.Address = topLeft + ":" + bottomRight;
                info.StartRow = startRow;
                info.StartCol = startCol;
            }
            finally
            {
                SafeReleaseCom(range);
                SafeReleaseCom(sheet);
                SafeCloseWorkbook(workbook);
                SafeQuitExcel(excel);
            }

            return info;
            }
        }

        /// <summary>
        /// Returns the AUTO-resolved used range as rows of normalized cell text, top row first,
        /// with no flip and no merge handling. A missing file or an empty sheet gives an empty
        /// list.
        /// </summary>
        public List<string[]> ReadUsedRangeRows(string path, string sheetName)
        {
            var result = new List<string[]>();

            RangeInfo info = GetEffectiveRangeInfo(path, sheetName, "AUTO");
            if (info.RowCount <= 0 || info.ColCount <= 0 || string.IsNullOrWhiteSpace(info.Address))
                return result;

            object excel = null, workbook = null, sheet = null, range = null;

            try
            {
                excel = CreateExcelApp();
                workbook = OpenWorkbook(excel, path);
                sheet = GetWorksheet(workbook, sheetName);
                range = GetRange(sheet, info.Address);

                int rows = GetCount(range, "Rows");
                int cols = GetCount(range, "Columns");

                for (int r = 1; r <= rows; r++)
                {
                    // One slot per column, so every returned row has the same length.
                    var row = new string[cols];

                    for (int c = 1; c <= cols; c++)
                    {
                        object cell = null;

                        try
                        {
                            cell = GetCell(range, r, c);
                            row[c - 1] = NormalizeCellText(ReadCellText(cell));
                        }
                        finally
                        {
                            SafeReleaseCom(cell);
                        }
                    }

                    result.Add(row);
                }
            }
            finally
            {
                SafeReleaseCom(range);
                SafeReleaseCom(sheet);
                SafeCloseWorkbook(workbook);
                SafeQuitExcel(excel);
            }

            return result;
        }

        /// <summary>
        /// Maps null, blank, or any casing of auto after trimming to the literal AUTO that
        /// GetEffectiveRangeInfo tests for. Any other input is returned trimmed and otherwise
        /// unchanged, leaving Excel to judge whether it is a valid address.
        /// </summary>
        public static string NormalizeRangeAddress(string rangeAddress)
        {
            if (string.IsNullOrWhiteSpace(rangeAddress))
                return "AUTO";

            if (string.Equals(rangeAddress.Trim(), "AUTO", StringComparison.OrdinalIgnoreCase))
                return "AUTO";

            return rangeAddress.Trim();
        }

        /// <summary>
        /// Turns null into an empty string, converts CRLF and lone CR to LF, then trims. CRLF must
        /// be replaced before CR, or a CRLF pair would become two line breaks.
        /// </summary>
        public static string NormalizeCellText(string text)
        {
            if (text == null)
                return string.Empty;

            return text.Replace("\r\n", "\n").Replace('\r', '\n').Trim();
        }

        /// <summary>
        /// Counts the pieces between LF characters and expects normalized text. Blank text still
        /// counts as one line, so a written row never records less than 1; a\nb gives 2.
        /// </summary>
        private static int CountTextLines(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 1;

            return text.Split(new[] { '\n' }, StringSplitOptions.None).Length;
        }

        /// <summary>
        /// Starts a new Excel instance on every call and hides it with alerts off, so no dialog can
        /// block the automation. A creation failure is rethrown as InvalidOperationException that
        /// carries the original exception.
        /// </summary>
        private static object CreateExcelApp()
        {
            object excel;
            try
            {
                // CreateObject resolves the ProgID as Type.GetTypeFromProgID does on Windows, and
                // also works on runtimes without unmanaged activation.
                excel = Microsoft.VisualBasic.Interaction.CreateObject("Excel.Application");
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Excel.Application не зарегистрирован.", ex);
            }

            excel.GetType().InvokeMember(
                "DisplayAlerts",
                BindingFlags.SetProperty,
                null,
                excel,
                new object[] { false });

            excel.GetType().InvokeMember(
                "Visible",
                BindingFlags.SetProperty,
                null,
                excel,
                new object[] { false });

            return excel;
        }

        /// <summary>
        /// Passes the first three positional arguments of Workbooks.Open: path, no link updates,
        /// read-only. The Workbooks collection is released at once, while the returned workbook
        /// belongs to the caller, which closes it through SafeCloseWorkbook.
        /// </summary>
        private static object OpenWorkbook(object excel, string path)
        {
            object workbooks = null;
            try
            {
                workbooks = excel.GetType().InvokeMember(
                    "Workbooks",
                    BindingFlags.GetProperty,
                    null,
                    excel,
                    null);

                return workbooks.GetType().InvokeMember(
                    "Open",
                    BindingFlags.InvokeMethod,
                    null,
                    workbooks,
                    new object[]
                    {
                        path,   // Filename
                        false,  // UpdateLinks
                        true    // ReadOnly
                    });
            }
            finally
            {
                SafeReleaseCom(workbooks);
            }
        }

        /// <summary>
        /// Looks the sheet up by name through Worksheets.Item; the collection is released here and
        /// the sheet is left for the caller to release.
        /// </summary>
        private static object GetWorksheet(object workbook, string sheetName)
        {
            object sheets = null;
            try
            {
                sheets = workbook.GetType().InvokeMember(
                    "Worksheets",
                    BindingFlags.GetProperty,
                    null,
                    workbook,
                    null);

                return sheets.GetType().InvokeMember(
                    "Item",
                    BindingFlags.GetProperty,
                    null,
                    sheets,
                    new object[] { sheetName });
            }
            finally
            {
                SafeReleaseCom(sheets);
            }
        }

        /// <summary>
        /// Returns the Range for an A1-style address; the caller owns the result and must release
        /// it.
        /// </summary>
        private static object GetRange(object sheet, string address)
        {
            return sheet.GetType().InvokeMember(
                "Range",
                BindingFlags.GetProperty,
                null,
                sheet,
                new object[] { address });
        }

        /// <summary>
        /// Row and col are 1-based and relative to the range's top-left cell, not the sheet; only
        /// the intermediate Cells collection is released here.
        /// </summary>
        private static object GetCell(object range, int row, int col)
        {
            object cells = null;
            try
            {
                cells = range.GetType().InvokeMember(
                    "Cells",
                    BindingFlags.GetProperty,
                    null,
                    range,
                    null);

                return cells.GetType().InvokeMember(
                    "Item",
                    BindingFlags.GetProperty,
                    null,
                    cells,
                    new object[] { row, col });
            }
            finally
            {
                SafeReleaseCom(cells);
            }
        }

        /// <summary>
        /// Same lookup as GetCell, but in absolute sheet coordinates.
        /// </summary>
        private static object GetWorksheetCell(object sheet, int row, int col)
        {
            object cells = null;
            try
            {
                cells = sheet.GetType().InvokeMember(
                    "Cells",
                    BindingFlags.GetProperty,
                    null,
                    sheet,
                    null);

                return cells.GetType().InvokeMember(
                    "Item",
                    BindingFlags.GetProperty,
                    null,
                    cells,
                    new object[] { row, col });
            }
            finally
            {
                SafeReleaseCom(cells);
            }
        }

        /// <summary>
        /// Reads a collection property such as Rows or Columns and returns its Count, releasing the
        /// collection so the count leaves no reference behind.
        /// </summary>
        private static int GetCount(object owner, string collectionName)
        {
            object collection = null;
            try
            {
                collection = owner.GetType().InvokeMember(
                    collectionName,
                    BindingFlags.GetProperty,
                    null,
                    owner,
                    null);

                return Convert.ToInt32(collection.GetType().InvokeMember(
                    "Count",
                    BindingFlags.GetProperty,
                    null,
                    collection,
                    null));
            }
            finally
            {
                SafeReleaseCom(collection);
            }
        }

        /// <summary>
        /// Reads a property such as Row or Column; Convert.ToInt32 accepts whichever boxed numeric
        /// type comes back.
        /// </summary>
        private static int GetInt(object owner, string propertyName)
        {
            return Convert.ToInt32(owner.GetType().InvokeMember(
                propertyName,
                BindingFlags.GetProperty,
                null,
                owner,
                null));
        }

        /// <summary>
        /// Reads a property as double; ReadTable uses it for column Width.
        /// </summary>
        private static double GetDouble(object owner, string propertyName)
        {
            return Convert.ToDouble(owner.GetType().InvokeMember(
                propertyName,
                BindingFlags.GetProperty,
                null,
                owner,
                null));
        }

        /// <summary>
        /// Reads a property as bool; ReadTable and CellHasValue use it for MergeCells.
        /// </summary>
        private static bool GetBool(object owner, string propertyName)
        {
            return Convert.ToBoolean(owner.GetType().InvokeMember(
                propertyName,
                BindingFlags.GetProperty,
                null,
                owner,
                null));
        }

        /// <summary>
        /// Tries Value2, then Value, then Text, moving on when a read throws or returns null; a
        /// failure reading Text propagates. Value2 and Value are converted by Convert.ToString in
        /// the current culture. Because Value2 comes first, a date cell yields its serial number,
        /// not a formatted date.
        /// </summary>
        private static string ReadCellText(object cell)
        {
            try
            {
                object valueObj = cell.GetType().InvokeMember(
                    "Value2",
                    BindingFlags.GetProperty,
                    null,
                    cell,
                    null);

                if (valueObj != null)
                    return Convert.ToString(valueObj);
            }
            catch
            {
            }

            try
            {
                object valueObj = cell.GetType().InvokeMember(
                    "Value",
                    BindingFlags.GetProperty,
                    null,
                    cell,
                    null);

                if (valueObj != null)
                    return Convert.ToString(valueObj);
            }
            catch
            {
            }

            return Convert.ToString(cell.GetType().InvokeMember(
                "Text",
                BindingFlags.GetProperty,
                null,
                cell,
                null));
        }

        /// <summary>
        /// Builds a reference such as B2 from a 1-based row and column; 0 or less throws. The row
        /// number is formatted with the invariant culture so no culture-specific digits appear.
        /// </summary>
        private static string BuildA1Address(int row, int col)
        {
            if (row <= 0) throw new ArgumentOutOfRangeException(nameof(row));
            if (col <= 0) throw new ArgumentOutOfRangeException(nameof(col));

            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1}",
                BuildColumnName(col),
                row);
        }

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26, which has no zero
        /// digit; that is why col is decremented before each step. Example: 28 becomes 27, giving
        /// B, and 27 / 26 = 1; then 1 becomes 0, giving A, so the result is AB. 26 gives Z, and 0
        /// or less gives an empty string.
        /// </summary>
        private static string BuildColumnName(int col)
        {
            string result = string.Empty;

            while (col > 0)
            {
                col--;
                result = ((char)('A' + (col % 26))) + result;
                col /= 26;
            }

            return result;
        }

        /// <summary>
        /// Checks the cell's own text first, then, for a merged cell, the text of the merge area's
        /// top-left cell. An exception on either path is swallowed and the answer falls to false.
        /// </summary>
        private static bool CellHasValue(object cell)
        {
            try
            {
                string text = ReadCellText(cell);
                if (!string.IsNullOrWhiteSpace(text))
                    return true;
            }
            catch
            {
            }

            try
            {
                bool merged = GetBool(cell, "MergeCells");
                if (merged)
                {
                    object mergeArea = null;
                    object first = null;

                    try
                    {
                        mergeArea = cell.GetType().InvokeMember(
                            "MergeArea",
                            BindingFlags.GetProperty,
                            null,
                            cell,
                            null);

                        first = GetCell(mergeArea, 1, 1);

                        string text = ReadCellText(first);
                        return !string.IsNullOrWhiteSpace(text);
                    }
                    finally
                    {
                        SafeReleaseCom(first);
                        SafeReleaseCom(mergeArea);
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Judges raw Value2 entries: null and DBNull are empty, and a string is empty when blank
        /// after NormalizeCellText. Anything else counts as content unless it converts to a blank
        /// string, so a numeric 0 or a false bool counts as content.
        /// </summary>
        private static bool CellValueHasContent(object value)
        {
            if (value == null || value == DBNull.Value)
                return false;

            if (value is string s)
                return !string.IsNullOrWhiteSpace(NormalizeCellText(s));

            return !string.IsNullOrWhiteSpace(Convert.ToString(value));
        }

        /// <summary>
        /// Closes with SaveChanges false and always releases the workbook; errors are ignored so
        /// cleanup inside a finally block cannot replace the exception that is already propagating.
        /// </summary>
        private static void SafeCloseWorkbook(object workbook)
        {
            try
            {
                if (workbook != null)
                {
                    workbook.GetType().InvokeMember(
                        "Close",
                        BindingFlags.InvokeMethod,
                        null,
                        workbook,
                        new object[] { false });
                }
            }
            catch
            {
            }
            finally
            {
                SafeReleaseCom(workbook);
            }
        }

        /// <summary>
        /// Quits the application and always releases it, ignoring errors for the same reason.
        /// </summary>
        private static void SafeQuitExcel(object excel)
        {
            try
            {
                if (excel != null)
                {
                    excel.GetType().InvokeMember(
                        "Quit",
                        BindingFlags.InvokeMethod,
                        null,
                        excel,
                        null);
                }
            }
            catch
            {
            }
            finally
            {
                SafeReleaseCom(excel);
            }
        }

        /// <summary>
        /// FinalReleaseComObject drops the wrapper's reference count to zero at once, so the object
        /// must not be used through that wrapper afterwards. Null and non-COM objects are skipped,
        /// and errors are swallowed.
        /// </summary>
        private static void SafeReleaseCom(object obj)
        {
            try
            {
                if (obj != null && Marshal.IsComObject(obj))
                    Marshal.FinalReleaseComObject(obj);
            }
            catch
            {
            }
        }
    }
}
