/*
 * Wraps another IDpApiValueProvider and keeps every non-null result in an in-memory dictionary,
 * keyed by version path, method and header pairs. Repeated identical queries are answered from
 * that dictionary without calling the inner provider. Entries are never removed for the lifetime
 * of the instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace DiagnosisPlatformApiClient.Internal
{
    internal class DpApiValueCache : IDpApiValueProvider
    {
        private readonly ILogger _logger;
        private IDpApiValueProvider _dpApiClient;
        private readonly Dictionary<string, object> _cache;

        public DpApiValueCache(IDpApiValueProvider client, ILoggerFactory loggerFactory)
        {
            _dpApiClient = client;
            // Logs under the DpApiHttpClient category, so the cache's trace lines share that
            // category with the HTTP client's.
            _logger = loggerFactory.CreateLogger(typeof(DpApiHttpClient));
            _cache = new Dictionary<string, object>();
        }

        public async Task<T?> Get<T>(ApiVersion apiVersion, ApiMethod method, IDictionary<string, string>? header = null,
            CancellationToken cancellationToken = default) where T : class
        {
            // build key
            var cacheKey = $"{apiVersion.Path}%%%%%{method.Method}%%%%%{string.Join(string.Empty, header?.Select(kv => "###" + kv.Key+ "###" + kv.Value+ "###") ?? Enumerable.Empty<string>())}";
            
            // check cache
            if (_cache.TryGetValue(cacheKey, out var result))
            {
                _logger.LogTrace($"Found cached value for {apiVersion.Path} {method.Method} {string.Join(";", header?.Select(kv => kv.Key + ":" + kv.Value) ?? new List<string>())}");
                // The key ignores T, so the as cast returns null if the value stored under this
                // key has a different type.
                return result as T;
            }

            // query actual value
            var value =  await  _dpApiClient.Get<T>(apiVersion, method, header, cancellationToken);

            // add non null values to cache
            if (value != null)
            {
                _cache.Add(cacheKey, value);
            }
            return value;
        }
    }
}
