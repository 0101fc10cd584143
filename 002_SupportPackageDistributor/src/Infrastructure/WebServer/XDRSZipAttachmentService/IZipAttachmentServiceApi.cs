/*
 * Declares two asynchronous calls: one gets heavy-file storage data for a zip attachment's
 * presigned URL, and the other posts a ZipAttachmentDto.
 */
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;

namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService
{
    public interface IZipAttachmentServiceApi
    {
        public Task<HeavyFileStorageDataDto> GetPresignedUrlForZipAttachment();
        public Task PostZipAttachment(ZipAttachmentDto dto);
    }   
}
