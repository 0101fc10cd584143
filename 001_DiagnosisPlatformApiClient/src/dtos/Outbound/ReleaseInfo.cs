namespace DiagnosisPlatformApiClient.dtos.Outbound
{
    /// <summary>
    /// The release as named by its display name "month/year".
    /// </summary>
    public record ReleaseInfo(string Month, string Year);
}
