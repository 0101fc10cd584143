using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;

namespace DiagnosisPlatformApiClient.Tests;

/// <summary>
/// The stubs/ program on a free loopback port, answering from a copy of stubs/dpapi.json in a
/// folder of its own.
/// </summary>
public sealed class StubServer : IAsyncDisposable
{
    public const string ApiKey = "test-api-key";

    private readonly WebApplication _app;

    private StubServer(WebApplication app, string folder)
    {
        _app = app;
        Folder = folder;
    }

    public string Folder { get; }

    public string BaseUrl => _app.Urls.First();

    public string StorageFolder => Path.Combine(Folder, "storage");

    private string DataFile => Path.Combine(Folder, "dpapi.json");

    public static async Task<StubServer> Start()
    {
        var folder = Directory.CreateTempSubdirectory("stubs").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "dpapi.json"), Path.Combine(folder, "dpapi.json"));
        var app = ServiceStubs.Build([
            "--urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", $"--ApiKey={ApiKey}",
            $"--DpApiData={Path.Combine(folder, "dpapi.json")}", $"--StorageFolder={Path.Combine(folder, "storage")}"]);
        await app.StartAsync();
        return new StubServer(app, folder);
    }

    /// <summary>
    /// Changes the DpApi's answers; the stub reads them anew on the next request.
    /// </summary>
    public void EditData(Action<JsonNode> edit)
    {
        var data = JsonNode.Parse(File.ReadAllText(DataFile))!;
        edit(data);
        File.WriteAllText(DataFile, data.ToJsonString());
    }

    public DpApiClient Client(bool caching = true, string apiKey = ApiKey) =>
        new(BaseUrl, NullLoggerFactory.Instance, apiKey, caching);

    public async ValueTask DisposeAsync()
    {
        await _app.DisposeAsync();
        Directory.Delete(Folder, true);
    }
}
