/*
 * Declares only a nullable ToString for authorization implementations.
 */
using System.Net;

namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.Authorization
{
    public interface IZipAttachmentServiceAuthorization
    {
        public string? ToString();
    }
}
