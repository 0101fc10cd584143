/*
 * Holds the record posted to the upload-zip endpoint, with get-only properties set once in the
 * constructor. The constructor takes uploadType before metaData, so positional callers must follow
 * that order.
 */
using System.Text.Json.Serialization;

namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;

public class ZipAttachmentDto
{
    public ZipAttachmentDto(string fileName, string keyName, string uploadType, string metaData, string scope)
    {
        FileName = fileName;
        KeyName = keyName;
        MetaData = metaData;
        Scope = scope;
        UploadType = uploadType;
    }

    [JsonPropertyName("fileName")]
    public string FileName { get; }

    [JsonPropertyName("keyName")]
    public string KeyName { get; }

    [JsonPropertyName("metaData")]
    public string MetaData { get; }

    [JsonPropertyName("scope")]
    public string Scope { get; }

    [JsonPropertyName("uploadType")]
    public string UploadType { get; }
}
