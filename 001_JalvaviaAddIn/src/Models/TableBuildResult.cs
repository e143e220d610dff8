/*
 * Left, right, bottom and top bounds of a built table, held as double values.
 */
namespace Jalvavia.AddIn.Models
{
    public sealed class TableBuildResult
    {
        public double LeftMm { get; set; }
        public double RightMm { get; set; }
        public double BottomMm { get; set; }
        public double TopMm { get; set; }
    }
}
