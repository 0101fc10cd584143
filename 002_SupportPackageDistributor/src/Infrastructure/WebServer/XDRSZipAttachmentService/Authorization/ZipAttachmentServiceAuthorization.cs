/*
 * Builds an authorization string from the application id and hardware id reported by the system
 * information provider, placed between a fixed prefix and a fixed suffix.
 */
using System.Collections.Generic;
using System.Text;
using SystemInformationProvider;

namespace SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.Authorization;

public class ZipAttachmentServiceAuthorization : ValueObject, IZipAttachmentServiceAuthorization
{
    private readonly string _appId;

    private readonly string _hardwareId;

    public ZipAttachmentServiceAuthorization(ISystemInformationProvider systemInformationProvider)
    {
        // Both ids are read once at construction, so later changes in the provider are not seen.
        _appId = systemInformationProvider.ApplicationId.ToString();
        _hardwareId = systemInformationProvider.HardwareId;
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.Append("000000000000");
        stringBuilder.Append(_appId);
        stringBuilder.Append(_hardwareId);
        stringBuilder.Append("0000000X");

        return stringBuilder.ToString();
    }

    protected override IEnumerable<object> GetAtomicValues()
    {
        // Only the two ids take part here; the fixed prefix and suffix are the same for every
        // instance.
        yield return _appId;
        yield return _hardwareId;
    }
}
