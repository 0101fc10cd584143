namespace SupportPackageDistributor.Configuration;

/// <summary>
/// Values the application builds from its environment variables.
/// </summary>
public class EnvironmentVariables
{
    public EnvironmentVariables(string dpApiBaseUrl)
    {
        DpApiBaseUrl = dpApiBaseUrl;
    }

    public string DpApiBaseUrl { get; }
}
