/*
 * Builds the posted attachment record from a package path and sends only the file name without its
 * extension, taken from the injected path helper; the other values pass through unchanged,
 * reordered to match ZipAttachmentDto's constructor.
 */
using SupportToolSystemWrapper.Interfaces;

namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;

public class ZipAttachmentMapper : IZipAttachmentMapper
{
    private readonly IPath _pathInstance;

    public ZipAttachmentMapper(IPath pathInstance)
    {
        _pathInstance = pathInstance;
    }

    public ZipAttachmentDto CreateDto(string supportPackageFilePath, string metaData, string keyName, string uploadType, string scope)
    {
        var fileName = _pathInstance.GetFileNameWithoutExtension(supportPackageFilePath);

        return new ZipAttachmentDto(fileName, keyName, uploadType, metaData, scope);
    }
}
