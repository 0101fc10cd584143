/*
 * License response shape: a status string plus a nested PropertiesDto that holds an app id, a
 * hardware id, a value, a number and an expiration date, with the date kept as a string.
 */
namespace DiagnosisPlatformApiClient.dtos.V2_0
{
    public class XentryLicenseDto
    {
        public PropertiesDto Properties { get; set; }
        public string Status { get; set; }
    }

    public class PropertiesDto
    {
        public int? AppId { get; set; }
        public string HardwareId { get; set; }
        public string Value { get; set; }
        public int? Number { get; set; }
        public string ExpirationDate { get; set; }
    }
}
