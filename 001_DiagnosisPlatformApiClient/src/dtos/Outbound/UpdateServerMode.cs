/*
 * Enumerates the update server modes returned by GetXentryUpdateServiceMode, Unknown among them.
 */
namespace DiagnosisPlatformApiClient.dtos.Outbound
{
    public enum UpdateServerMode
    {
        RetailDataStorage,
        Light,
        Unknown,
        LightUsb,
        Deactivated
    }
}
