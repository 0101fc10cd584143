/*
 * Performs GET requests against the DpApi and deserialises the JSON body into the requested type.
 * The public Get builds the endpoint from the version path and the method, adds the api-key
 * header, and delegates to the private Get. The private Get prefixes the base URL, attaches the
 * headers, sends the request and throws on a non-success status. HTTP, deserialisation and
 * cancellation failures inside the try are logged and rethrown as DpApiValueNotAvailableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using DiagnosisPlatformApiClient.Exceptions;
using Microsoft.Extensions.Logging;

namespace DiagnosisPlatformApiClient.Internal
{
    public class DpApiHttpClient : IDpApiValueProvider
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;
        private readonly string _apiKey;
        private readonly ILogger _logger;

        public DpApiHttpClient(string baseUrl, ILoggerFactory loggerFactory, HttpClient httpClient, string apiKey)
        {
            _logger = loggerFactory.CreateLogger(typeof(DpApiHttpClient));
            _baseUrl = baseUrl;
            _httpClient = httpClient;
            _apiKey = apiKey;
        }

        public async Task<T?> Get<T>(ApiVersion apiVersion, ApiMethod method, IDictionary<string, string>? header = null,
            CancellationToken cancellationToken = default) where T : class
        {
            // The api-key entry goes into a copy, so the caller's dictionary stays as given and
            // can be passed again.
            var headerDict = new Dictionary<string, string>(header ?? new Dictionary<string, string>());
            // Example: V2_0 with DeviceInformation gives api/v2.0/DeviceInformation, and the
            // private Get then prepends the base URL and a slash.
            var endpoint = apiVersion.Path + "/" + method.Method;
            // Add throws ArgumentException if the caller already supplied an api-key entry; this
            // happens before the try block, so that exception is not wrapped.
            headerDict.Add("api-key", _apiKey);

            try
            {
                // The response is disposed only after the body has been read on the next line, so
                // the order of these two steps matters.
                using var result = await Get(endpoint, headerDict, cancellationToken);
                // A JSON body of null yields null here, and the method returns it without
                // throwing.
                return await result.Content.ReadFromJsonAsync<T>(cancellationToken);
            }
            catch (HttpRequestException e)
            {
                // The logged headers come from the caller's dictionary with any api-key entry
                // filtered out, so the key added above never reaches the log.
                _logger.LogError(e,
                    $"Error while querying DpApi. Url: {endpoint}, headers: {string.Join("; ", header?.Where(kv => kv.Key != "api-key").Select(kv => $"{kv.Key}:{kv.Value}") ?? new List<string>())}");
                throw new DpApiValueNotAvailableException(apiVersion, method);
            }
            catch (Exception e)
            {
                // This branch also catches JSON errors and OperationCanceledException, so a
                // cancelled token surfaces as DpApiValueNotAvailableException.
                _logger.LogError(e,
                    $"Error while getting DpApi values for url {endpoint} and converting to {typeof(T)}.");
                throw new DpApiValueNotAvailableException(apiVersion, method);
            }
        }

        private async Task<HttpResponseMessage> Get(string endpoint, IDictionary<string, string>? header,
            CancellationToken cancellationToken)
        {
            // The request message is disposed when this method returns, while the response it
            // produced goes back to the caller.
            using var message = new HttpRequestMessage(HttpMethod.Get, _baseUrl + "/" + endpoint);
            header?.Keys.ToList().ForEach(headerKey => message.Headers.Add(headerKey, header[headerKey]));

            _logger.LogTrace($"Querying DpApi with endpoint {_baseUrl}/{endpoint}.");
            var result = await _httpClient.SendAsync(message, cancellationToken);
            _logger.LogTrace($"Query http status code: {result.StatusCode}");
            // A non-2xx status throws HttpRequestException here, and the public Get catches it.
            result.EnsureSuccessStatusCode();
            return result;
        }
    }
}
