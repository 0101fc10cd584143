/*
 * Common contract for fetching one typed value per version and method with optional headers,
 * implemented by DpApiHttpClient and by DpApiValueCache.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosisPlatformApiClient.Internal
{
    public interface IDpApiValueProvider
    {
        Task<T?> Get<T>(ApiVersion apiVersion, ApiMethod method, IDictionary<string, string>? header = null,
            CancellationToken cancellationToken = default) where T : class;
    }
}
