/*
 * License record on disk, written by ActivationForm after a successful activation or trial and
 * serialized to JSON under the DataMember names. Every member is a string, so timestamps are
 * stored as text rather than as DateTime.
 */
using System.Runtime.Serialization;

namespace Jalvavia.AddIn.Models
{
    [DataContract]
    public sealed class StoredLicense
    {
        [DataMember(Name = "licenseKey")]
        public string LicenseKey { get; set; } = string.Empty;

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; } = string.Empty;

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; } = string.Empty;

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

        /// <summary>
        /// Set to the local UTC clock in round-trip "O" format when the record is saved; the server
        /// does not supply it.
        /// </summary>
        [DataMember(Name = "activatedAtUtc")]
        public string ActivatedAtUtc { get; set; } = string.Empty;

        /// <summary>
        /// Copied as-is from the server reply, so its format is whatever the server sends.
        /// </summary>
        [DataMember(Name = "validUntilUtc")]
        public string ValidUntilUtc { get; set; } = string.Empty;

        [DataMember(Name = "lastValidatedAtUtc")]
        public string LastValidatedAtUtc { get; set; } = string.Empty;

        /// <summary>
        /// ActivationForm writes the literal "active" here.
        /// </summary>
        [DataMember(Name = "lastKnownLicenseStatus")]
        public string LastKnownLicenseStatus { get; set; } = string.Empty;

        [DataMember(Name = "lastValidationMessage")]
        public string LastValidationMessage { get; set; } = string.Empty;
    }
}
