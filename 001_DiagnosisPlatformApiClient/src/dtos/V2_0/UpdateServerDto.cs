/*
 * Raw update server mode and address strings as read from JSON.
 */
namespace DiagnosisPlatformApiClient.dtos.V2_0
{
    public class UpdateServerDto
    {
        public string Mode { get; set; }
        public string Address { get; set; }
    }
}
