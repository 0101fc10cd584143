/*
 * Uploads a local file with an HTTP PUT to a presigned URL, streaming it through a custom
 * HttpContent that reports progress after each buffer written. UploadHeavyFile opens the file,
 * wraps it in ProgressStreamContent, sends it with no client timeout, and throws if the response
 * status is not a success. Progress is logged at trace level as bytes sent of the stream's full
 * length.
 */
using Microsoft.Extensions.Logging;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SupportPackageDistributor.Infrastructure.WebServer.AWSStorageService;

public class AWSStorageServiceApi : IAWSStorageServiceApi
{
    private readonly ILogger<AWSStorageServiceApi> _logger;

    private const int BufferSize = 81920;

    public AWSStorageServiceApi(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<AWSStorageServiceApi>();
    }

    public async Task UploadHeavyFile(HeavyFileStorageDataDto heavyFileStorageData, string path)
    {
        await using var fileStream = File.OpenRead(path);

        var progressStreamContent = new ProgressStreamContent(fileStream, BufferSize, (uploaded, total) => _logger.LogTrace($"Uploaded {uploaded} of {total} bytes ({(double)uploaded / total:P})"));

        // A new client is made for each upload with an infinite timeout, so a large file is not
        // cut off by HttpClient's default 100-second limit.
        using var httpClient = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        using var request = new HttpRequestMessage(HttpMethod.Put, heavyFileStorageData.PresignedURL)
        {
            Content = progressStreamContent
        };

        _logger.LogInformation($"...transfer to AWS started for {Path.GetFileName(path)}.");

        using var response = await httpClient.SendAsync(request);

        _logger.LogInformation($"...transfer to AWS finished for {Path.GetFileName(path)}.");

        // This runs after the "finished" log, so a failed status is first logged as finished and
        // then thrown as HttpRequestException.
        response.EnsureSuccessStatusCode();
    }
}

public class ProgressStreamContent : HttpContent
{
    private const int DefaultBufferSize = 81920;

    private readonly Stream _stream;

    private readonly int _bufferSize;

    private readonly Action<long, long> _progressCallback;

    public ProgressStreamContent(Stream stream, int bufferSize, Action<long, long> progressCallback)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        // A non-positive size falls back to 81920 bytes.
        _bufferSize = bufferSize > 0 ? bufferSize : DefaultBufferSize;
        _progressCallback = progressCallback ?? throw new ArgumentNullException(nameof(progressCallback));
    }

    protected override async Task SerializeToStreamAsync(Stream targetStream, System.Net.TransportContext context)
    {
        var buffer = new byte[_bufferSize];
        long totalBytesRead = 0;
        // An empty file never enters the loop, so the callback is not called for it. With 200000
        // bytes read in full 81920-byte chunks, the callback sees 81920, 163840, then 200000.
        long totalLength = _stream.Length;

        int bytesRead;
        while ((bytesRead = await _stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            await targetStream.WriteAsync(buffer, 0, bytesRead);
            totalBytesRead += bytesRead;
            _progressCallback.Invoke(totalBytesRead, totalLength);
        }
    }

    protected override bool TryComputeLength(out long length)
    {
        // Reporting the length up front lets the request carry a Content-Length header instead of
        // using chunked encoding.
        length = _stream.Length;
        return true;
    }
}
