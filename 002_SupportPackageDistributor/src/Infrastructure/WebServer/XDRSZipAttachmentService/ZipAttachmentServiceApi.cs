/*
 * Talks to the zip attachment web service over one preconfigured HttpClient: a GET fetches a
 * storage key and presigned upload URL, and a POST sends the record describing an uploaded file.
 * The client is built once in the constructor with the base address, proxy, bearer token, gateway
 * id header and timeout, so both calls share those settings for the object's lifetime. Failures in
 * either call are wrapped in service-specific exceptions.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using SupportPackageDistributor.Infrastructure.WebServer.Exceptions;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.Authorization;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;
using SystemInformationProvider;

namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService;

/// <inheritdoc />
public class ZipAttachmentServiceApi : IZipAttachmentServiceApi
{
    /// <summary>
    /// Applies to each request through HttpClient.Timeout; an expired request surfaces as
    /// TaskCanceledException, not HttpRequestException.
    /// </summary>
    private const double ClientTimeoutInSeconds = 59;
    private readonly HttpClient _httpClientInstance;
    private readonly ILogger<ZipAttachmentServiceApi> _logger;

    public ZipAttachmentServiceApi(ILoggerFactory loggerFactory,
        ISystemInformationProvider systemInformationProvider,
        IZipAttachmentServiceAuthorization authorization, string baseUrl, string apiGatewayId)
    {
        _logger = loggerFactory.CreateLogger<ZipAttachmentServiceApi>();
        // baseUrl must be an absolute URI; otherwise new Uri throws UriFormatException before any
        // client exists.
        _httpClientInstance = GetClient(systemInformationProvider, authorization, new Uri(baseUrl), apiGatewayId);
    }

    public async Task<HeavyFileStorageDataDto> GetPresignedUrlForZipAttachment()
    {
        try
        {
            // A relative path starting with a slash replaces any path in the base address, so only
            // the scheme, host and port of baseUrl are kept.
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/xdrs/zip-attachment-service/v1/presigned-url");
            var response = await _httpClientInstance.SendAsync(request);
            _logger.LogInformation($"Request send to get S3 storage location: {Environment.NewLine} {request.Method} {request.RequestUri}");
            // Throws HttpRequestException for a non-success code, which the first catch turns into
            // StorageDataForHeavyFileException.
            response.EnsureSuccessStatusCode();
            _logger.LogInformation($"...got response with status code {response.StatusCode}.");
            var jsonString = await response.Content.ReadAsStringAsync();
            var heavyFileStorageDataDto = JsonSerializer.Deserialize<HeavyFileStorageDataDto>(jsonString);
            if (heavyFileStorageDataDto == null)
                throw new StorageDataForHeavyFileException(
                    $"Could not get storage data for heavy file. The deserialization of the response content failed unexpectedly.");
            _logger.LogInformation("...keyName from response: " + heavyFileStorageDataDto.KeyName);
            return heavyFileStorageDataDto;
        }
        catch (HttpRequestException httpRequestException)
        {
            // StatusCode is null when no response arrived, for example on a connection failure.
            throw new StorageDataForHeavyFileException(
                $"... got response with unexpected status code {httpRequestException.StatusCode}. Cause of error: {httpRequestException.HttpRequestError}");
        }
        catch (Exception e)
        {
            // Also catches the StorageDataForHeavyFileException thrown above for a null result,
            // JSON parse errors and timeouts, and rewraps each with a deserialization message that
            // carries over only e.Message.
            throw new StorageDataForHeavyFileException(
                "... could not deserialize response. Cause of error: " + e.Message);
        }
    }

    public async Task PostZipAttachment(ZipAttachmentDto dto)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/xdrs/zip-attachment-service/v1/upload-zip");
            // Property names in the body come from ZipAttachmentDto's JsonPropertyName attributes,
            // such as fileName and keyName.
            var jsonContent = JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = true });
            request.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            var response = await _httpClientInstance.SendAsync(request);
            _logger.LogInformation(
                $"Request send to provide data for uploaded file: {Environment.NewLine} {request.Method} {request.RequestUri} {Environment.NewLine} Content: {jsonContent}");
            response.EnsureSuccessStatusCode();
            _logger.LogInformation($"...got response with status code {response.StatusCode}.");
        }
        catch (HttpRequestException httpRequestException)
        {
            // Only HttpRequestException is caught here; other exceptions, such as a timeout, reach
            // the caller unwrapped.
            var message =
                $"... got response with unexpected status code {httpRequestException.StatusCode}. Cause of error: {httpRequestException.HttpRequestError}";
            _logger.LogError(httpRequestException, message);
            throw new CombineHeavyFileWithJobException(message);
        }
    }

    private HttpClient GetClient(ISystemInformationProvider systemInformationProvider,
        IZipAttachmentServiceAuthorization authorization, Uri baseAddress, string apiGatewayId)
    {
        // A WebProxy without an address sends requests directly, so it serves as the default when
        // the system reports no proxy for the base address.
        var proxy = new WebProxy();

        var systemProxyAddress = systemInformationProvider.Proxy.GetProxy(baseAddress);
        // A returned address equal to the destination means no proxy applies; any other address
        // becomes the proxy, with local addresses bypassed.
        if (systemProxyAddress != baseAddress)
        {
            proxy = new WebProxy(systemProxyAddress, true);
        }


        var httpClientHandler = new HttpClientHandler
        {
            Proxy = proxy
        };

        // proxy is never null here, so UseProxy ends up true and the choice between direct and
        // proxied rests on the WebProxy itself.
        httpClientHandler.UseProxy = httpClientHandler.Proxy != null;

        var configuredHttpClientInstance = new HttpClient(httpClientHandler)
        {
            BaseAddress = baseAddress
        };
        configuredHttpClientInstance.DefaultRequestHeaders.Accept.Clear();
        configuredHttpClientInstance.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
        configuredHttpClientInstance.DefaultRequestHeaders.Accept.Add(
            new MediaTypeWithQualityHeaderValue("application/json"));
        // The token text is read from the authorization object's ToString once, at construction,
        // so every request from this instance sends the same header.
        configuredHttpClientInstance.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", authorization.ToString());
        configuredHttpClientInstance.DefaultRequestHeaders.UserAgent.ParseAdd("HttpClientSupportPackageUploader/3.0.0");
        configuredHttpClientInstance.DefaultRequestHeaders.Add("x-apigw-api-id", apiGatewayId);
        configuredHttpClientInstance.Timeout = TimeSpan.FromSeconds(ClientTimeoutInSeconds);

        return configuredHttpClientInstance;
    }
}
