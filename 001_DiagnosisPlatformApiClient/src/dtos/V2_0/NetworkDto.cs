/*
 * Carries the online flag, which stays null when the JSON omits it.
 */
namespace DiagnosisPlatformApiClient.dtos.V2_0
{
    public class NetworkDto
    {
        public bool? Online { get; set; }
    }
}
