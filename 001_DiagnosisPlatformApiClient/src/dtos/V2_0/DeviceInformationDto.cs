/*
 * Deserialisation target for device details; each of its six string properties stays null when its
 * JSON field is missing.
 */
namespace DiagnosisPlatformApiClient.dtos.V2_0
{
    public class DeviceInformationDto
    {
        public string Country { get; set; }
        public string HardwareId { get; set; }
        public string Language { get; set; }
        public string SerialNumber { get; set; }
        public string SystemNumber { get; set; }
        public string Platform { get; set; }
    }
}
