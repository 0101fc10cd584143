/*
 * Builds a ZipAttachmentDto from a package path, meta data, key name, upload type and scope.
 */
namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects
{
    public interface IZipAttachmentMapper
    {
        public ZipAttachmentDto CreateDto(string supportPackageFilePath, string metaData, string keyName, string uploadType, string scope);
    }
}
