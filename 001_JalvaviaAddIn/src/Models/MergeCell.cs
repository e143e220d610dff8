/*
 * Immutable description of one merged block: the row and column where it starts, plus how many
 * rows and columns it spans, all fixed by the constructor.
 */
namespace Jalvavia.AddIn.Models
{
    public sealed class MergeCell
    {
        public MergeCell(int row, int col, int rowSpan, int colSpan)
        {
            Row = row;
            Col = col;
            RowSpan = rowSpan;
            ColSpan = colSpan;
        }

        public int Row { get; }
        public int Col { get; }
        public int RowSpan { get; }
        public int ColSpan { get; }
    }
}
