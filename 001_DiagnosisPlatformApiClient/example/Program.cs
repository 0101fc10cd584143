// Reads a workstation's details through the DpApi client and prints them.
// Usage: dotnet run -- <DpApi base URL> <api key>
using DiagnosisPlatformApiClient;
using Microsoft.Extensions.Logging.Abstractions;

// The tool takes exactly two arguments, the base URL and then the API key; any other count prints
// the usage and exits with code 1.
if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: DiagnosisPlatformApiClient.Example <DpApi base URL> <api key>");
    return 1;
}

// The API key is passed after the logger factory, and the null logger factory discards all of the
// client's log output.
var client = new DpApiClient(args[0], NullLoggerFactory.Instance, args[1]);

Console.WriteLine($"Hardware id:          {await client.GetHardwareId()}");
Console.WriteLine($"Platform:             {await client.GetPlatformName()}");
Console.WriteLine($"Country, language:    {await client.GetTwoLetterIsoCountryName()}, {await client.GetLanguageISO()}");
Console.WriteLine($"App id:               {await client.GetApplicationId()}");
Console.WriteLine($"Licence number:       {await client.GetLicenseNumber()}");
// The validity text stands beside the boolean, so a false result still shows the status behind it,
// such as "NotLicensed".
Console.WriteLine($"Start key valid:      {await client.IsXdStartKeyValid()} ({await client.GetStartKeyValidity()})");
Console.WriteLine($"Image version:        {await client.GetImageVersion()} (recovery {await client.GetRecoveryVersion()})");
// The release is read once so that its month and year can both go into one line, e.g. "12/2026".
var releaseInfo = await client.GetReleaseInfo();
// The ":d" format prints the installation date as a short date in the current culture.
Console.WriteLine($"Release:              {releaseInfo.Month}/{releaseInfo.Year}, installed {await client.GetXdReleaseInstallationDate():d}");
Console.WriteLine($"Add-ons:              {string.Join(", ", await client.GetInstalledAddOns())}");
Console.WriteLine($"App type:             {await client.GetAppType()}");
Console.WriteLine($"Online:               {await client.GetIsSystemOnline()}");
Console.WriteLine($"Update server:        {await client.GetXentryUpdateServiceMode()} at {await client.GetXentryUpdateServiceAddress()}");
var proxySettings = await client.GetProxySettings();
// A proxy that is disabled prints "off"; any other proxy prints as address:port, e.g.
// proxy.local:3128.
Console.WriteLine($"Proxy:                {(proxySettings.Enabled == false ? "off" : $"{proxySettings.Address}:{proxySettings.Port}")}");
return 0;
