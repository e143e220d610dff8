/*
 * Describes a range by its address text, its size in rows and columns, and its starting row and
 * column.
 */
namespace Jalvavia.AddIn.Models
{
    public sealed class RangeInfo
    {
        public string Address { get; set; } = string.Empty;
        public int RowCount { get; set; }
        public int ColCount { get; set; }
        public int StartRow { get; set; }
        public int StartCol { get; set; }
    }
}
