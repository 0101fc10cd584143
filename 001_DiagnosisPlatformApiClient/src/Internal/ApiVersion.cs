/*
 * Holds the version path prefix, for example api/v2.0, that DpApiHttpClient puts before the method
 * segment.
 */
namespace DiagnosisPlatformApiClient.Internal
{
    public class ApiVersion
    {
        public static readonly ApiVersion V1_0 = new ApiVersion("api/v1.0");
        public static readonly ApiVersion V2_0 = new ApiVersion("api/v2.0");

        public string Path { get; }

        public ApiVersion(string path)
        {
            this.Path = path;
        }
    }
}
