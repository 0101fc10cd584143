/*
 * Exposes single platform values (license, device, image, release, network, proxy and
 * update-server data) as typed async getters, each built on one call to an IDpApiValueProvider.
 * Each getter asks the provider for a V2_0 DTO by ApiMethod, logs the raw field, and returns it or
 * throws DpApiValueNotAvailableException naming the version, method and missing field. The
 * provider is chosen once in the constructor: either the given one or a DpApiValueCache wrapping
 * it, and every getter shares that instance. Several getters read different fields of the same
 * DTO, yet each makes its own Get call. The proxy getters also turn settings into an IWebProxy
 * through CreateWebProxy, and the online check is the one getter that catches errors.
 */
#nullable enable

using DiagnosisPlatformApiClient.Exceptions;
using DiagnosisPlatformApiClient.Internal;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosisPlatformApiClient
{
    /// <summary>
    /// Apart from GetIsSystemOnline, the getters share one shape: a null anywhere in the ?. chain
    /// from DTO to field falls through to the ?? throw. Callers therefore get a value or
    /// DpApiValueNotAvailableException, never null, while exceptions raised by the provider itself
    /// pass through unchanged.
    /// </summary>
    public class DpApiClient : IDpApiClient
    {
        /// <summary>
        /// Assigned once in a constructor and never replaced; depending on the caching flag, it is
        /// either the caller's provider or a DpApiValueCache wrapped around it.
        /// </summary>
        private readonly IDpApiValueProvider _dpApiValueProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// Builds a DpApiHttpClient from baseUrl and apiKey, with a new HttpClient created for each
        /// DpApiClient instance, then chains to the provider constructor, so caching defaults to
        /// true here as well.
        /// </summary>
        public DpApiClient(string baseUrl, ILoggerFactory loggerFactory, string apiKey, bool caching = true) :
            this(new DpApiHttpClient(baseUrl, loggerFactory, new HttpClient(), apiKey), loggerFactory, caching)
        {
        }

        /// <summary>
        /// The logger category is taken from typeof(DpApiClient), not from the runtime type.
        /// </summary>
        public DpApiClient(IDpApiValueProvider dpApiClient, ILoggerFactory loggerFactory, bool caching = true)
        {
            _logger = loggerFactory.CreateLogger(typeof(DpApiClient));
            // When true (the default), the given provider is wrapped in a DpApiValueCache built
            // with the same logger factory. When false, it is stored directly, and every getter
            // calls it on each request.
            if (caching)
            {
                _logger.LogInformation("Using DpApi client with caching enabled.");
                _dpApiValueProvider = new DpApiValueCache(dpApiClient, loggerFactory);
            }
            else
            {
                _logger.LogInformation("Using DpApi client with caching disabled.");
                _dpApiValueProvider = dpApiClient;
            }
        }

        /// <summary>
        /// AppId sits under Properties of the license DTO, so a null DTO, null Properties or null
        /// AppId all end in the exception naming "AppId". The nullable int is unwrapped by ??.
        /// </summary>
        public async Task<int> GetApplicationId(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for AppId.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.XentryLicenseDto>(
                ApiVersion.V2_0, ApiMethod.XentryLicense, cancellationToken: cancellationToken);

            _logger.LogInformation($"Result for DpApi query for AppId: {result?.Properties?.AppId}");

            return result?.Properties?.AppId
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.XentryLicense, "AppId");
        }

        /// <summary>
        /// Reads AppType from the product DTO; a null DTO or null AppType throws naming "AppType".
        /// </summary>
        public async Task<string> GetAppType(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for product app type.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.ProductDto>(
                ApiVersion.V2_0, ApiMethod.Product, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for product app type: " + result?.AppType);

            return result?.AppType
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.Product, "AppType");
        }

        /// <summary>
        /// Same license DTO as GetApplicationId, but this reads Properties.Value; the exception
        /// names "Value", the DTO field, not the method's wording.
        /// </summary>
        public async Task<string> GetCleanLicenseNumber(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for clean license number.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.XentryLicenseDto>(
                ApiVersion.V2_0, ApiMethod.XentryLicense, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for clean license number (dto property name: value): " + result?.Properties?.Value);

            return result?.Properties?.Value
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.XentryLicense, "Value");
        }

        /// <summary>
        /// HardwareId here comes from the device-information DTO; GetLicenseHardwareId reads a
        /// different HardwareId under the license DTO's Properties.
        /// </summary>
        public async Task<string> GetHardwareId(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for hardware id.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.DeviceInformationDto>(
                ApiVersion.V2_0, ApiMethod.DeviceInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for hardware id: " + result?.HardwareId);

            return result?.HardwareId
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.DeviceInformation, "HardwareId");
        }

        public async Task<string> GetImageVersion(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for image version.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.ImageInformationDto>(
                ApiVersion.V2_0, ApiMethod.ImageInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for image version: " + result?.Version);

            return result?.Version
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ImageInformation, "Version");
        }

        /// <summary>
        /// AddOnTopicalityDate is nullable, and ?? unwraps it to DateTimeOffset; only a null DTO or
        /// null date throws.
        /// </summary>
        public async Task<DateTimeOffset> GetInstalledAddOnDate(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for installed AddOn date.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.ReleaseInformationDto>(
                ApiVersion.V2_0, ApiMethod.ReleaseInformation, cancellationToken: cancellationToken);

            _logger.LogInformation($"Result for DpApi query for installed AddOn date: {result?.AddOnTopicalityDate}");

            return result?.AddOnTopicalityDate
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ReleaseInformation, "AddOnTopicalityDate");
        }

        public async Task<string[]> GetInstalledAddOns(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for InstalledAddOns.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.ReleaseInformationDto>(
                ApiVersion.V2_0, ApiMethod.ReleaseInformation, cancellationToken: cancellationToken);

            // When the list or DTO is null, the log falls back to Array.Empty<int>(), so the
            // message ends with an empty string instead of failing.
            _logger.LogInformation($"Result for DpApi query for AddOns: {string.Join(", ", result?.InstalledAddons ?? Array.Empty<int>())}");

            // Each number is converted with ToString, so [3, 17] becomes ["3", "17"]. An empty
            // list returns an empty array without throwing; only a null list or DTO throws, and
            // the exception names "AddOns" rather than the DTO field InstalledAddons.
            return result?.InstalledAddons?.Select(addon => addon.ToString()).ToArray()
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ReleaseInformation, "AddOns");
        }

        /// <summary>
        /// Unlike every other getter, this one catches any exception, whether from the provider,
        /// from the null-Online throw below, or an OperationCanceledException from the token. It
        /// logs the exception and returns true, so a failed query reads as online.
        /// </summary>
        public async Task<bool> GetIsSystemOnline(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for online status of system (online or offline).");
            try
            {
                var result = await _dpApiValueProvider.Get<dtos.V2_0.NetworkDto>(
                    ApiVersion.V2_0, ApiMethod.Network, cancellationToken: cancellationToken);

                _logger.LogInformation($"Result for DpApi query for online status of system (online or offline): {result?.Online}");

                return result?.Online
                    ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.Network, "Online");
            }
            catch (Exception e)
            {
                // Because DpApiValueNotAvailableException derives from Exception, a missing Online
                // field also lands here and yields true instead of propagating.
                _logger.LogError(e, "Error while querying Dp Api v4 network controller. Applying default values for online -> true.");
                return true;
            }
        }

        public async Task<string> GetLanguageISO(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for language iso.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.DeviceInformationDto>(
                ApiVersion.V2_0, ApiMethod.DeviceInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for language iso " + result?.Language);

            return result?.Language
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.DeviceInformation, "Language");
        }

        /// <summary>
        /// Reads HardwareId under the license DTO's Properties; the exception carries the plain
        /// name "HardwareId", the same string GetHardwareId uses for the device DTO, and only
        /// ApiMethod tells them apart.
        /// </summary>
        public async Task<string> GetLicenseHardwareId(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for license hardware id.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.XentryLicenseDto>(
                ApiVersion.V2_0, ApiMethod.XentryLicense, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for license hardware id: " + result?.Properties?.HardwareId);

            return result?.Properties?.HardwareId
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.XentryLicense, "HardwareId");
        }

        public async Task<int> GetLicenseNumber(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for license number.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.XentryLicenseDto>(
                ApiVersion.V2_0, ApiMethod.XentryLicense, cancellationToken: cancellationToken);

            _logger.LogInformation($"Result for DpApi query for license number: {result?.Properties?.Number}");

            // Number is a nullable int under Properties; null at any step throws naming "Number".
            return result?.Properties?.Number
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.XentryLicense, "Number");
        }

        public async Task<string> GetPlatformName(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for platform name.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.DeviceInformationDto>(
                ApiVersion.V2_0, ApiMethod.DeviceInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for platform name: " + result?.Platform);

            return result?.Platform
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.DeviceInformation, "Platform");
        }

        /// <summary>
        /// Returns the raw DTO with no field checks, unlike GetProxy. Only a null DTO throws, and
        /// the field name passed is "proxySettingsDto", taken by nameof from the local variable.
        /// </summary>
        public async Task<dtos.V2_0.ProxySettingsDto> GetProxySettings(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for proxy settings: address and port.");

            var proxySettingsDto = await _dpApiValueProvider.Get<dtos.V2_0.ProxySettingsDto>(
                ApiVersion.V2_0, ApiMethod.ProxySettings, cancellationToken: cancellationToken);
            // Interpolates the whole DTO, so what this line prints depends on ProxySettingsDto's
            // ToString.
            _logger.LogInformation($"Result for DpApi query for proxy settings: {proxySettingsDto}");
            if (proxySettingsDto is null)
            {
                throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ProxySettings, nameof(proxySettingsDto));
            }

            return proxySettingsDto;
        }

        /// <summary>
        /// Sends the request without extra headers and leaves all null checking to CreateWebProxy.
        /// The log line reports whether username and password are null, not their values.
        /// </summary>
        public async Task<IWebProxy> GetProxy(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for web proxy without url.");

            var proxySettingsDto = await _dpApiValueProvider.Get<dtos.V2_0.ProxySettingsDto>(
                ApiVersion.V2_0, ApiMethod.ProxySettings, cancellationToken: cancellationToken);
            _logger.LogInformation($"Result for DpApi query for web proxy without url: address = {proxySettingsDto?.Address}; port = {proxySettingsDto?.Port}; username null? {proxySettingsDto?.Username == null}; password null? {proxySettingsDto?.Password == null}");

            return CreateWebProxy(proxySettingsDto);
        }

        /// <summary>
        /// Works like the parameterless overload, except that the url is sent to the provider in an
        /// "x-url" header dictionary. url goes into the dictionary unchecked, and the log line
        /// includes it verbatim.
        /// </summary>
        public async Task<IWebProxy> GetProxy(string url, CancellationToken cancellationToken = default)
        {
            _logger.LogInformation($"Querying DpApi for web proxy with provided url {url}.");

            var proxySettingsDto = await _dpApiValueProvider.Get<dtos.V2_0.ProxySettingsDto>(
                ApiVersion.V2_0, ApiMethod.ProxySettings,
                header: new Dictionary<string, string>() { { "x-url", url } },
                cancellationToken: cancellationToken);
            _logger.LogInformation($"Result for DpApi query for web proxy with url: address = {proxySettingsDto?.Address}; port = {proxySettingsDto?.Port}; username null? {proxySettingsDto?.Username == null}; password null? {proxySettingsDto?.Password == null}");

            return CreateWebProxy(proxySettingsDto);
        }

        /// <summary>
        /// Reads RecoveryVersion from the same ImageInformation DTO as GetImageVersion, through a
        /// separate provider call; the log text says "image version", but the value logged is
        /// RecoveryVersion.
        /// </summary>
        public async Task<string> GetRecoveryVersion(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for recovery version.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.ImageInformationDto>(
                ApiVersion.V2_0, ApiMethod.ImageInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for image version: " + result?.RecoveryVersion);

            return result?.RecoveryVersion
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ImageInformation, "RecoveryVersion");
        }

        /// <summary>
        /// A new mapper is created on each call and given ReleaseDisplayname, which may be null.
        /// Whenever the mapper yields null, the exception names "ReleaseDisplayname".
        /// </summary>
        public async Task<dtos.Outbound.ReleaseInfo> GetReleaseInfo(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for release information (display name month/year).");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.ReleaseInformationDto>(
                ApiVersion.V2_0, ApiMethod.ReleaseInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for release information (display name month/year) = " + result?.ReleaseDisplayname);

            return new Mapper.ReleaseInformationToReleaseInfoMapper().FromDto(result?.ReleaseDisplayname)
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ReleaseInformation, "ReleaseDisplayname");
        }

        /// <summary>
        /// ExpirationDate is returned as the raw string from Properties, with no date parsing;
        /// GetXdReleaseInstallationDate, by contrast, returns a typed date.
        /// </summary>
        public async Task<string> GetStartKeyExpirationDate(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for startkey expiration date.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.XentryLicenseDto>(
                ApiVersion.V2_0, ApiMethod.XentryLicense, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for startkey expiration date: " + result?.Properties?.ExpirationDate);

            return result?.Properties?.ExpirationDate
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.XentryLicense, "ExpirationDate");
        }

        /// <summary>
        /// Returns the license DTO's Status string as is; IsXdStartKeyValid reads the same field
        /// and maps it to a bool.
        /// </summary>
        public async Task<string> GetStartKeyValidity(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for startkey validity.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.XentryLicenseDto>(
                ApiVersion.V2_0, ApiMethod.XentryLicense, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for startkey validity: " + result?.Status);

            return result?.Status
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.XentryLicense, "Status");
        }

        /// <summary>
        /// SystemNumber and SerialNumber (next getter) are separate fields of the
        /// device-information DTO, each fetched with its own provider call.
        /// </summary>
        public async Task<string> GetSystemId(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for system id.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.DeviceInformationDto>(
                ApiVersion.V2_0, ApiMethod.DeviceInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for system id = " + result?.SystemNumber);

            return result?.SystemNumber
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.DeviceInformation, "SystemNumber");
        }

        public async Task<string> GetSystemSerialNo(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for system serial no.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.DeviceInformationDto>(
                ApiVersion.V2_0, ApiMethod.DeviceInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for system serial no " + result?.SerialNumber);

            return result?.SerialNumber
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.DeviceInformation, "SerialNumber");
        }

        /// <summary>
        /// Returns Country as the DTO holds it; nothing here checks that it is two letters.
        /// </summary>
        public async Task<string> GetTwoLetterIsoCountryName(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for country ISO name (two letter).");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.DeviceInformationDto>(
                ApiVersion.V2_0, ApiMethod.DeviceInformation, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for country ISO name (two letter): " + result?.Country);

            return result?.Country
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.DeviceInformation, "Country");
        }

        public async Task<DateTimeOffset> GetXdReleaseInstallationDate(CancellationToken cancellationToken = default)
        {
			_logger.LogInformation("Querying DpApi for xd release installation date.");

			var result = await _dpApiValueProvider.Get<dtos.V2_0.ReleaseInformationDto>(
				ApiVersion.V2_0, ApiMethod.ReleaseInformation, cancellationToken: cancellationToken);

			_logger.LogInformation($"Result for DpApi query for xd release installation date: {result?.InstallationDate}");

			// InstallationDate is nullable and is unwrapped to DateTimeOffset by ??; a null DTO or
			// null date throws.
			return result?.InstallationDate
				?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ReleaseInformation, "InstallationDate");
		}

        /// <summary>
        /// Returns Address from the update-server DTO as a string; the value is not parsed or
        /// validated as an address.
        /// </summary>
        public async Task<string> GetXentryUpdateServiceAddress(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for xentry update service ip.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.UpdateServerDto>(
                ApiVersion.V2_0, ApiMethod.UpdateServer, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for xentry update service ip: " + result?.Address);

            return result?.Address
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.UpdateServer, "Address");
        }

        public async Task<dtos.Outbound.UpdateServerMode> GetXentryUpdateServiceMode(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for xentry update service mode.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.UpdateServerDto>(
                ApiVersion.V2_0, ApiMethod.UpdateServer, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for xentry update service mode: " + result?.Mode);

            // A null Mode throws here, before the try block, so that exception reaches the caller
            // as is, without the rewrapping below.
            string mode = result?.Mode
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.UpdateServer, "Mode");
            try
            {
                // Enum.Parse<T> is case-sensitive and also accepts numeric strings, so "1" parses
                // even when no member has that value. An empty or unmatched name throws
                // ArgumentException.
                return Enum.Parse<dtos.Outbound.UpdateServerMode>(mode);
            }
            catch (Exception e)
            {
                // Rewraps any parse failure with the original as inner exception, so callers see a
                // single exception type for both missing and unparsable modes.
                throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.UpdateServer, "Mode", e);
            }
        }

        public async Task<bool> IsXdStartKeyValid(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Querying DpApi for validity of xentry start key.");

            var result = await _dpApiValueProvider.Get<dtos.V2_0.XentryLicenseDto>(
                ApiVersion.V2_0, ApiMethod.XentryLicense, cancellationToken: cancellationToken);

            _logger.LogInformation("Result for DpApi query for validity of xentry start key = " + result?.Status);

            // Status is passed to the mapper, which returns a nullable bool. Whenever the mapper
            // yields null, for whatever input, the exception names "Status".
            return new Mapper.ReleaseInformationToXdStartKeyValidityMapper().FromDto(result?.Status)
                ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.XentryLicense, "Status");
        }

        /// <summary>
        /// Turns settings into an IWebProxy. A null DTO throws. Enabled explicitly false yields an
        /// empty WebProxy. Enabled true or null requires Address, Username, Password and Port all
        /// to be present.
        /// </summary>
        private static IWebProxy CreateWebProxy(dtos.V2_0.ProxySettingsDto? proxySettings)
        {
            if (proxySettings is null)
            {
                throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ProxySettings, nameof(proxySettings));
            }

            // The "is bool enabled" pattern matches only a non-null value, so a null Enabled falls
            // through and is handled exactly like true.
            if(proxySettings?.Enabled is bool enabled
                && enabled == false)
            {
                // The parameterless WebProxy has no address, so callers get a proxy object without
                // having to handle a null.
                return new WebProxy();
            }

            // Fields are checked in the order Address, Username, Password, Port, so the exception
            // names the first missing one. For example, with Address set and both Username and
            // Port null, the exception names "Username". Credentials are therefore required
            // whenever the proxy is not disabled.
            string address = proxySettings?.Address ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ProxySettings, nameof(proxySettings.Address));
            string username = proxySettings?.Username ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ProxySettings, nameof(proxySettings.Username));
            string password = proxySettings?.Password ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ProxySettings, nameof(proxySettings.Password));
            int port = proxySettings?.Port ?? throw new DpApiValueNotAvailableException(ApiVersion.V2_0, ApiMethod.ProxySettings, nameof(proxySettings.Port));

            // WebProxy(string, int) builds the proxy address from host and port; for example, Port
            // 8080 puts 8080 into that address. The credentials are attached to the same instance.
            return new WebProxy(address, port) { Credentials = new NetworkCredential(username, password) };
        }
    }
}
