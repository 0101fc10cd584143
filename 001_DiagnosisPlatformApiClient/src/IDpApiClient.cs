/*
 * Declares the asynchronous queries that a caller can make against the diagnosis platform API,
 * each of which takes an optional cancellation token. The values cover identity, licence, locale,
 * image, release, update-server and proxy data. A nullable return type marks a result that may
 * come back as null, while the non-nullable ones promise a value.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DiagnosisPlatformApiClient.dtos.Outbound;
using DiagnosisPlatformApiClient.dtos.V2_0;

namespace DiagnosisPlatformApiClient
{
    public interface IDpApiClient
    {
        Task<int> GetApplicationId(CancellationToken cancellationToken = default);
        Task<string?> GetCleanLicenseNumber(CancellationToken cancellationToken = default);
        Task<string> GetHardwareId(CancellationToken cancellationToken = default);
        /// <summary>
        /// Here the token parameter is named cancellation, not cancellationToken, so a caller
        /// passing it by name must use that spelling; GetRecoveryVersion does the same.
        /// </summary>
        Task<string?> GetImageVersion(CancellationToken cancellation = default);
        Task<string[]?> GetInstalledAddOns(CancellationToken cancellationToken = default);
        Task<bool> GetIsSystemOnline(CancellationToken cancellationToken = default);
        Task<string> GetLanguageISO(CancellationToken cancellationToken = default);
        Task<string> GetLicenseHardwareId(CancellationToken cancellationToken = default);
        Task<int> GetLicenseNumber(CancellationToken cancellationToken = default);
        Task<string> GetPlatformName(CancellationToken cancellationToken = default);
        /// <summary>
        /// Two overloads exist: this one takes no argument and the next takes a url string, and
        /// both may complete with null.
        /// </summary>
        Task<IWebProxy?> GetProxy(CancellationToken cancellationToken = default);
        Task<IWebProxy?> GetProxy(string url, CancellationToken cancellationToken = default);
        Task<string?> GetRecoveryVersion(CancellationToken cancellation = default);
        Task<ReleaseInfo?> GetReleaseInfo(CancellationToken cancellationToken = default);
        Task<string?> GetSystemId(CancellationToken cancellationToken = default);
        Task<string?> GetSystemSerialNo(CancellationToken cancellationToken = default);
        Task<string> GetTwoLetterIsoCountryName(CancellationToken cancellationToken = default);
        Task<bool> IsXdStartKeyValid(CancellationToken cancellationToken = default);
        Task<string?> GetStartKeyExpirationDate(CancellationToken cancellationToken = default);
        Task<string?> GetStartKeyValidity(CancellationToken cancellationToken = default);
        Task<System.DateTimeOffset> GetXdReleaseInstallationDate(CancellationToken cancellationToken = default);
        Task<System.DateTimeOffset> GetInstalledAddOnDate(CancellationToken cancellationToken = default);
        Task<string?> GetAppType(CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the outbound UpdateServerMode enum, whereas GetProxySettings hands back the V2_0
        /// ProxySettingsDto as it is.
        /// </summary>
        Task<UpdateServerMode> GetXentryUpdateServiceMode(CancellationToken cancellationToken = default);
        Task<string?> GetXentryUpdateServiceAddress(CancellationToken cancellationToken = default);
        Task<ProxySettingsDto?> GetProxySettings(CancellationToken cancellationToken = default);
    }
}
