/*
 * Body of a trial request: the product code and the device identity, with no license key,
 * serialized under the camelCase names set by DataMember.
 */
using System.Runtime.Serialization;

namespace Jalvavia.AddIn.Models
{
    [DataContract]
    public sealed class StartTrialRequest
    {
        [DataMember(Name = "productCode")]
        public string ProductCode { get; set; } = "JALVAVIA";

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; } = string.Empty;

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; } = string.Empty;
    }
}
