/*
 * Pairs a count of remaining days with the message text for it.
 */
namespace Jalvavia.AddIn.Models
{
    public sealed class LicenseWarningInfo
    {
        public int DaysRemaining { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
