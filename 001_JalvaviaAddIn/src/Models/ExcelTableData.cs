/*
 * Holds a worksheet range's data: its location, its merged regions, a two-dimensional grid of cell
 * text, the source column widths and a line count per row. Values starts as an empty 0 by 0 array.
 */
using System.Collections.Generic;

namespace Jalvavia.AddIn.Models
{
    public sealed class ExcelTableData
    {
        public RangeInfo RangeInfo { get; set; } = new RangeInfo();
        public List<MergeCell> Merges { get; set; } = new List<MergeCell>();
        public string[,] Values { get; set; } = new string[0, 0];
        public List<double> SourceColumnWidths { get; set; } = new List<double>();
        public List<int> RowLineCounts { get; set; } = new List<int>();
    }
}
