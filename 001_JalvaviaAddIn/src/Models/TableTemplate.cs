/*
 * Saved settings for turning a worksheet range into a table: the source file, sheet and range,
 * font and text height, anchor point, per-column widths, row heights and text alignments, and
 * fallback sizes and flags.
 */
using System.Collections.Generic;

namespace Jalvavia.AddIn.Models
{
    public sealed class TableTemplate
    {
        public string Name { get; set; } = string.Empty;
        public string ExcelFilePath { get; set; } = string.Empty;
        public string SheetName { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to the literal text AUTO rather than to a cell address.
        /// </summary>
        public string RangeAddress { get; set; } = "AUTO";
        public string FontName { get; set; } = "Arial";
        public double TextHeight { get; set; } = 2.5;
        public double AnchorX { get; set; } = 100.0;
        public double AnchorY { get; set; } = 200.0;
        public List<double> ColumnWidths { get; set; } = new List<double>();
        public List<double> RowHeights { get; set; } = new List<double>();
        public List<string> ColumnTextAlignments { get; set; } = new List<string>();
        public double DefaultColumnWidth { get; set; } = 20.0;
        public double DefaultRowHeight { get; set; } = 6.0;
        public double TargetTableWidth { get; set; } = 180.0;
        /// <summary>
        /// Default heights for rows of one to four text lines are 6, 10, 14 and 18, rising by 4 for
        /// each extra line.
        /// </summary>
        public double OneLineRowHeight { get; set; } = 6.0;
        public double TwoLineRowHeight { get; set; } = 10.0;
        public double ThreeLineRowHeight { get; set; } = 14.0;
        public double FourLineRowHeight { get; set; } = 18.0;
        public bool AutoFitTableWidth { get; set; }
        public bool AutoRowHeights { get; set; }
        public bool HideGridLines { get; set; }
    }
}
