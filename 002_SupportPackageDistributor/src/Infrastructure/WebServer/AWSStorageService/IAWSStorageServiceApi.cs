/*
 * Declares an asynchronous upload of the file at a given path, using the supplied heavy-file
 * storage data.
 */
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;

namespace SupportPackageDistributor.Infrastructure.WebServer.AWSStorageService
{
    public interface IAWSStorageServiceApi
    {
        public Task UploadHeavyFile(HeavyFileStorageDataDto heavyFileStorageData, string path);
    }
}
