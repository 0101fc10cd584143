/*
 * Builds the HTTP-backed value provider, giving each Create call a new HttpClient along with the
 * supplied base URL, logger factory and API key.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace DiagnosisPlatformApiClient.Internal
{
    public class DpApiHttpClientFactory
    {
        public IDpApiValueProvider Create(string baseUrl, ILoggerFactory loggerFactory, string apiKey)
        {
            return new DpApiHttpClient(baseUrl, loggerFactory, new HttpClient(), apiKey);
        }
    }
}
