/*
 * Tests DpApiClient against a stub server that answers from its own copy of a JSON data file.
 * xUnit builds a new instance for each test and runs InitializeAsync first, so every test gets a
 * fresh server and fresh data. A test may rewrite that data through EditData and then build a new
 * client with _stub.Client() to read the changed answers. The tests cover the getters' parsed
 * values, the proxy built from the proxy settings, per-endpoint caching, and the
 * DpApiValueNotAvailableException raised for missing, rejected or unparsable values.
 */
using System.Net;
using System.Text.Json.Nodes;
using DiagnosisPlatformApiClient.dtos.Outbound;
using DiagnosisPlatformApiClient.dtos.V2_0;
using DiagnosisPlatformApiClient.Exceptions;
using DiagnosisPlatformApiClient.Internal;
using Microsoft.Extensions.Logging.Abstractions;

namespace DiagnosisPlatformApiClient.Tests;

/// <summary>
/// Each test reads the DpApi stub, serving the values of stubs/dpapi.json, through DpApiClient as
/// a caller builds it.
/// </summary>
public class DpApiClientTests : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync before any test body runs, so the null! only covers the gap after
    /// construction.
    /// </summary>
    private StubServer _stub = null!;

    /// <summary>
    /// Each test gets its own port and data folder, so one test's EditData never reaches another
    /// test.
    /// </summary>
    public async Task InitializeAsync() => _stub = await StubServer.Start();

    /// <summary>
    /// Stops the server and deletes its temporary folder along with any edits made to the data.
    /// </summary>
    public async Task DisposeAsync() => await _stub.DisposeAsync();

    [Fact]
    public async Task Reads_device_information()
    {
        var client = _stub.Client();

        Assert.Equal("HW4711", await client.GetHardwareId());
        Assert.Equal("de-DE", await client.GetLanguageISO());
        Assert.Equal("Workshop PC", await client.GetPlatformName());
        Assert.Equal("SYS-0042", await client.GetSystemId());
        Assert.Equal("SN-0815", await client.GetSystemSerialNo());
        Assert.Equal("DE", await client.GetTwoLetterIsoCountryName());
    }

    [Fact]
    public async Task Reads_licence_and_checks_the_start_key()
    {
        var client = _stub.Client();

        Assert.Equal(17, await client.GetApplicationId());
        Assert.Equal(1234567890, await client.GetLicenseNumber());
        // The clean licence number is the number as text, e.g. 1234567890 becomes "1234567890".
        Assert.Equal("1234567890", await client.GetCleanLicenseNumber());
        Assert.Equal("LHW4711", await client.GetLicenseHardwareId());
        Assert.Equal("2026-12-31", await client.GetStartKeyExpirationDate());
        Assert.Equal("NotLicensed", await client.GetStartKeyValidity());
        // A start key whose status is "NotLicensed" counts as not valid; the edit below sets "Ok",
        // which counts as valid.
        Assert.False(await client.IsXdStartKeyValid());

        // A new client is built after the edit, because the client above may return its cached
        // license answer.
        _stub.EditData(data => data["XentryLicense"]!["Status"] = "Ok");
        Assert.True(await _stub.Client().IsXdStartKeyValid());
    }

    [Fact]
    public async Task Reads_image_information()
    {
        var client = _stub.Client();

        Assert.Equal("25.12.1", await client.GetImageVersion());
        Assert.Equal("25.9.0", await client.GetRecoveryVersion());
    }

    [Fact]
    public async Task Reads_release_information()
    {
        var client = _stub.Client();

        Assert.Equal(["101", "205"], await client.GetInstalledAddOns());
        // Dates come back as DateTimeOffset values in UTC, so the test compares them against an
        // offset of zero.
        Assert.Equal(new DateTimeOffset(2026, 11, 15, 0, 0, 0, TimeSpan.Zero), await client.GetInstalledAddOnDate());
        Assert.Equal(new DateTimeOffset(2026, 12, 1, 8, 30, 0, TimeSpan.Zero), await client.GetXdReleaseInstallationDate());
        // Records compare by value, so a display name of "12/2026" must give Month "12" and Year
        // "2026".
        Assert.Equal(new ReleaseInfo("12", "2026"), await client.GetReleaseInfo());
    }

    [Fact]
    public async Task Reads_product_app_type()
    {
        Assert.Equal("Workshop", await _stub.Client().GetAppType());
    }

    [Fact]
    public async Task Reads_online_status()
    {
        Assert.False(await _stub.Client().GetIsSystemOnline());
    }

    [Fact]
    public async Task Reads_proxy_settings_and_builds_the_proxy_for_a_target()
    {
        var client = _stub.Client();

        var settings = await client.GetProxySettings();
        Assert.Equal(("proxy.local", 3128, true), (settings.Address, settings.Port, settings.Enabled));

        // The cast requires GetProxy to return a WebProxy; with no target it points at the
        // configured address and port.
        var proxy = (WebProxy)await client.GetProxy();
        Assert.Equal(new Uri("http://proxy.local:3128/"), proxy.Address);
        // The credentials are the settings' user name and password, and they are returned for
        // Basic authentication on the proxy address.
        var credentials = proxy.Credentials!.GetCredential(proxy.Address!, "Basic")!;
        Assert.Equal(("proxyuser", "proxypass"), (credentials.UserName, credentials.Password));

        // localhost stands in the bypass list, so the proxy for it sends requests directly.
        var direct = (WebProxy)await client.GetProxy("http://localhost/upload");
        // A WebProxy with a null Address sends requests directly, with no proxy.
        Assert.Null(direct.Address);
        Assert.Equal(proxy.Address, ((WebProxy)await client.GetProxy("http://example.org/upload")).Address);

        // A caller's header dictionary is left as it was given, so it can be sent again.
        var provider = new DpApiHttpClient(_stub.BaseUrl, NullLoggerFactory.Instance, new HttpClient(), StubServer.ApiKey);
        var header = new Dictionary<string, string> { ["x-url"] = "http://example.org/upload" };
        // The same dictionary is used twice; the second call succeeds and the dictionary still
        // holds only x-url, so Get adds no keys to it.
        await provider.Get<ProxySettingsDto>(ApiVersion.V2_0, ApiMethod.ProxySettings, header);
        Assert.Equal("proxy.local", (await provider.Get<ProxySettingsDto>(ApiVersion.V2_0, ApiMethod.ProxySettings, header))!.Address);
        Assert.Equal(["x-url"], header.Keys);
    }

    [Fact]
    public async Task Reads_update_server()
    {
        var client = _stub.Client();

        Assert.Equal("update.local", await client.GetXentryUpdateServiceAddress());
        Assert.Equal(UpdateServerMode.LightUsb, await client.GetXentryUpdateServiceMode());
    }

    [Fact]
    public async Task Caching_reuses_an_endpoints_answer_across_getters()
    {
        // Both clients read the same stub; only the first keeps the answers it has fetched.
        var cached = _stub.Client(caching: true);
        var uncached = _stub.Client(caching: false);
        // Hardware id and system id come from the same DeviceInformation answer, so this call
        // fills the cached client's entry for that endpoint.
        await cached.GetHardwareId();
        await uncached.GetHardwareId();

        _stub.EditData(data => data["DeviceInformation"]!["SystemNumber"] = "SYS-NEW");

        // The cached client answers GetSystemId from the DeviceInformation answer it already
        // holds, so the edit to SystemNumber stays unseen.
        Assert.Equal("SYS-0042", await cached.GetSystemId());
        Assert.Equal("SYS-NEW", await uncached.GetSystemId());
    }

    [Fact]
    public async Task A_missing_value_names_version_method_and_key()
    {
        _stub.EditData(data =>
        {
            // A removed key reads as no value, and the message names the API version, the method
            // and the key, as asserted below.
            data["ReleaseInformation"]!.AsObject().Remove("InstallationDate");
            data["XentryLicense"]!.AsObject().Remove("Status");
        });
        var client = _stub.Client();

        var installationDate = await Assert.ThrowsAsync<DpApiValueNotAvailableException>(() => client.GetXdReleaseInstallationDate());
        Assert.Equal("DpApi returned nothing for version api/v2.0 method ReleaseInformation key InstallationDate.", installationDate.Message);
        var startKey = await Assert.ThrowsAsync<DpApiValueNotAvailableException>(() => client.IsXdStartKeyValid());
        Assert.Equal("DpApi returned nothing for version api/v2.0 method XentryLicense key Status.", startKey.Message);
    }

    [Fact]
    public async Task A_wrong_api_key_fails_every_getter_but_online_status()
    {
        // The stub rejects this key, so every value read through it throws
        // DpApiValueNotAvailableException.
        var client = _stub.Client(apiKey: "wrong-key");

        await Assert.ThrowsAsync<DpApiValueNotAvailableException>(() => client.GetHardwareId());
        // The online status does not fail with the rejected key; with the wrong key it reports
        // true.
        Assert.True(await client.GetIsSystemOnline());
    }

    [Fact]
    public async Task An_unknown_update_server_mode_throws_with_the_parse_error_inside()
    {
        // "Offline" is not a member of UpdateServerMode, so parsing fails and the
        // ArgumentException becomes the inner exception.
        _stub.EditData(data => data["UpdateServer"]!["Mode"] = "Offline");

        var exception = await Assert.ThrowsAsync<DpApiValueNotAvailableException>(() => _stub.Client().GetXentryUpdateServiceMode());
        Assert.IsType<ArgumentException>(exception.InnerException);
    }

    [Fact]
    public async Task An_enabled_proxy_without_credentials_names_the_first_missing_field()
    {
        _stub.EditData(data =>
        {
            // Both credentials are removed while the proxy stays enabled; the message names
            // Username, so Username is checked before Password.
            data["ProxySettings"]!.AsObject().Remove("Username");
            data["ProxySettings"]!.AsObject().Remove("Password");
        });

        var exception = await Assert.ThrowsAsync<DpApiValueNotAvailableException>(() => _stub.Client().GetProxy());
        Assert.EndsWith("key Username.", exception.Message);
    }

    [Fact]
    public async Task A_release_display_name_without_slash_throws()
    {
        // The display name is split at a slash into month and year, so text with no slash cannot
        // be read as a ReleaseInfo.
        _stub.EditData(data => data["ReleaseInformation"]!["ReleaseDisplayname"] = "December 2026");

        await Assert.ThrowsAsync<DpApiValueNotAvailableException>(() => _stub.Client().GetReleaseInfo());
    }
}
