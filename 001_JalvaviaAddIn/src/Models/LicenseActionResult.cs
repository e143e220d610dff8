/*
 * Server reply to an activation or trial request, read from JSON by the DataMember names.
 * ActivationForm accepts it only when Success is true and Token is non-blank, and then copies most
 * of its fields into a StoredLicense.
 */
using System.Runtime.Serialization;

namespace Jalvavia.AddIn.Models
{
    [DataContract]
    public sealed class LicenseActionResult
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; } = string.Empty;

        [DataMember(Name = "licenseKey")]
        public string LicenseKey { get; set; } = string.Empty;

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; } = string.Empty;

        [DataMember(Name = "edition")]
        public string Edition { get; set; } = string.Empty;

        [DataMember(Name = "productCode")]
        public string ProductCode { get; set; } = string.Empty;

        [DataMember(Name = "licenseType")]
        public string LicenseType { get; set; } = string.Empty;

        [DataMember(Name = "billingPlan")]
        public string BillingPlan { get; set; } = string.Empty;

        [DataMember(Name = "token")]
        public string Token { get; set; } = string.Empty;

        [DataMember(Name = "validUntilUtc")]
        public string ValidUntilUtc { get; set; } = string.Empty;

        /// <summary>
        /// Read from the reply, but ActivationForm does not copy it into the stored license.
        /// </summary>
        [DataMember(Name = "remainingTransfers")]
        public int RemainingTransfers { get; set; }

        /// <summary>
        /// This property has no DataMember attribute, so it is never read from or written to JSON;
        /// only code can set it.
        /// </summary>
        public bool IsNetworkError { get; set; }
    }
}
