using System.Net;
using DiagnosisPlatformApiClient;
using Microsoft.Extensions.Logging;

namespace SystemInformationProvider;

/// <summary>
/// Reads each value through a caching DpApiClient. The calls run on the thread pool, so blocking on
/// them from a thread with a synchronization context does not deadlock.
/// </summary>
public class SystemInformationProviderService : ISystemInformationProvider
{
    private readonly IDpApiClient _dpApiClient;

    public SystemInformationProviderService(string dpApiBaseUrl, ILoggerFactory loggerFactory, string apiKey)
    {
        _dpApiClient = new DpApiClient(dpApiBaseUrl, loggerFactory, apiKey);
    }

    public int ApplicationId => Task.Run(() => _dpApiClient.GetApplicationId()).GetAwaiter().GetResult();

    public string HardwareId => Task.Run(() => _dpApiClient.GetHardwareId()).GetAwaiter().GetResult();

    public IWebProxy Proxy => Task.Run(() => _dpApiClient.GetProxy()).GetAwaiter().GetResult()!;
}
