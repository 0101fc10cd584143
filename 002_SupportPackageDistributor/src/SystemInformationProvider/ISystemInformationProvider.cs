using System.Net;

namespace SystemInformationProvider;

/// <summary>
/// The workstation's details that the upload needs.
/// </summary>
public interface ISystemInformationProvider
{
    int ApplicationId { get; }

    string HardwareId { get; }

    IWebProxy Proxy { get; }
}
