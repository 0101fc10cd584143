/*
 * Holds the image version and the recovery version strings read from JSON.
 */
namespace DiagnosisPlatformApiClient.dtos.V2_0
{
    public class ImageInformationDto
    {
        public string RecoveryVersion { get; set; }
        public string Version { get; set; }
    }
}
