/*
 * Carries the storage key and presigned upload URL returned by the presigned-url request; the
 * JsonPropertyName attributes map the response's keyName and presignedURL fields.
 */
using System.Text.Json.Serialization;

namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;

public class HeavyFileStorageDataDto
{
    public HeavyFileStorageDataDto(string keyName, string presignedUrl)
    {
        KeyName = keyName;
        PresignedURL = presignedUrl;
    }

    [JsonPropertyName("keyName")] public string KeyName { get; set; }

    [JsonPropertyName("presignedURL")] public string PresignedURL { get; set; }
}
