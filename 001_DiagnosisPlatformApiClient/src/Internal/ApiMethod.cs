/*
 * Names the endpoints that can be queried. Each static instance wraps a method segment that
 * DpApiHttpClient appends after the version path, and that DpApiValueCache and the exception
 * messages also use.
 */
namespace DiagnosisPlatformApiClient.Internal
{
    public class ApiMethod
    {
        public static readonly ApiMethod ReleaseInformation = new ApiMethod("ReleaseInformation");
        public static readonly ApiMethod Product = new ApiMethod("Product");
        public static readonly ApiMethod ProxySettings = new ApiMethod("ProxySettings");
        public static readonly ApiMethod DeviceInformation = new ApiMethod("DeviceInformation");
        public static readonly ApiMethod Network = new ApiMethod("Network");
        public static readonly ApiMethod ImageInformation = new ApiMethod("ImageInformation");
        public static readonly ApiMethod UpdateServer = new ApiMethod("UpdateServer");
        public static readonly ApiMethod XentryLicense = new ApiMethod("XentryLicense");

        /// <summary>
        /// The public constructor allows segments beyond the eight predefined ones, and nothing
        /// checks the string; the URL and the cache key depend only on Method, not on instance
        /// identity.
        /// </summary>
        public ApiMethod(string method)
        {
            Method = method;
        }

        public string Method { get; }
    }
}
