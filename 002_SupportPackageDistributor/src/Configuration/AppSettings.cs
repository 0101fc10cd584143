namespace SupportPackageDistributor.Configuration;

/// <summary>
/// The "Settings" section of appSettings.json.
/// </summary>
public class AppSettings
{
    public string DiagnosisPlatformApiKey { get; set; } = string.Empty;

    /// <summary>
    /// The API gateway's address.
    /// </summary>
    public string BaseUrl { get; set; } = string.Empty;

    public string JobWatchFolder { get; set; } = string.Empty;

    public string WatchFilter { get; set; } = string.Empty;

    /// <summary>
    /// Appended as given to the job's name, so it needs its own leading dot.
    /// </summary>
    public string? MetaDataFileExtension { get; set; }

    /// <summary>
    /// Added to now: -24 means a job created over 24 hours ago is outdated.
    /// </summary>
    public double MaxFileAgeInHours { get; set; }
}
