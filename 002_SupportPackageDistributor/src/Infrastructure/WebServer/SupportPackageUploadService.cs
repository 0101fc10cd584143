/*
 * Uploads a support package in three dependent steps: it fetches a storage key and presigned URL
 * from the zip attachment service, sends the file to that URL through the storage API, then posts
 * a record linking the file name, metadata and key. Each step needs the previous one to have
 * succeeded, since the upload needs the URL and the record needs the key.
 */
using SupportPackageDistributor.Infrastructure.WebServer.AWSStorageService;
using SupportPackageDistributor.Infrastructure.WebServer.Exceptions;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;

namespace SupportPackageDistributor.Infrastructure.WebServer;

/// <inheritdoc />
public class SupportPackageUploadService : ISupportPackageUploadService
{
    private const string Scope = "Support Package";
    private const string UploadType = "SupportPackage";
    private readonly IAWSStorageServiceApi _awsStorageServiceApi;
    private readonly IZipAttachmentMapper _zipAttachmentMapper;
    private readonly IZipAttachmentServiceApi _zipAttachmentServiceApi;

    public SupportPackageUploadService(
        IAWSStorageServiceApi awsStorageServiceApi,
        IZipAttachmentServiceApi zipAttachmentServiceApi,
        IZipAttachmentMapper zipAttachmentMapper)
    {
        _awsStorageServiceApi = awsStorageServiceApi;
        _zipAttachmentServiceApi = zipAttachmentServiceApi;
        _zipAttachmentMapper = zipAttachmentMapper;
    }

    public async Task Upload(string supportPackageFilePath, string metaData)
    {
        try
        {
            var heavyFileStorageDataDto = await _zipAttachmentServiceApi.GetPresignedUrlForZipAttachment();
            await _awsStorageServiceApi.UploadHeavyFile(heavyFileStorageDataDto, supportPackageFilePath);
            // Scope and UploadType are fixed constants, so every record from this service carries
            // the same two labels.
            var zipAttachmentDto = _zipAttachmentMapper.CreateDto(supportPackageFilePath, metaData,
                heavyFileStorageDataDto.KeyName, UploadType, Scope);
            await _zipAttachmentServiceApi.PostZipAttachment(zipAttachmentDto);
        }
        catch (Exception e)
        {
            // Any failure, including exceptions the two service APIs already wrapped, is rethrown
            // as UploadHeavyFileException with the original kept as the inner exception.
            throw new UploadHeavyFileException(
                $"Could not upload {supportPackageFilePath} Please check inner exception for details.", e);
        }
    }
}
