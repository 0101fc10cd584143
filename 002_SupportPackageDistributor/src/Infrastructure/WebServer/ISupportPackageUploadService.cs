/*
 * Uploads one support package file together with its meta data text.
 */
namespace SupportPackageDistributor.Infrastructure.WebServer
{
    public interface ISupportPackageUploadService
    {
        public Task Upload(string supportPackageFilePath, string metaData);
    }
}
