// Stand-in for the three servers that the project talks to and that can't be had here: the DpApi
// (the workstation's local service), the API gateway and the storage behind its presigned URLs.
// It serves only the routes that the project's code calls. Settings: ApiKey, DpApiData (the
// DpApi's answers, one property per method, read on each request) and StorageFolder.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

ServiceStubs.Build(args).Run();

public static class ServiceStubs
{
    private const string GatewayPath = "/api/xdrs/zip-attachment-service/v1";

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var settings = app.Configuration;
        string PathOf(string setting) => Path.Combine(app.Environment.ContentRootPath, settings[setting]!);
        var issuedKeys = new ConcurrentDictionary<string, bool>();

        app.MapGet("/api/v2.0/{method}", (string method, HttpRequest request) =>
        {
            if (string.IsNullOrEmpty(settings["ApiKey"]) || request.Headers["api-key"] != settings["ApiKey"])
            {
                return Results.Unauthorized();
            }

            var answer = JsonNode.Parse(File.ReadAllText(PathOf("DpApiData")))?[method];
            if (answer is null)
            {
                return Results.NotFound();
            }

            // The proxy answer for one target: a host in the bypass list is reached directly.
            if (method == "ProxySettings"
                && Uri.TryCreate(request.Headers["x-url"], UriKind.Absolute, out var target)
                && answer["ByPassList"] is JsonArray byPassList
                && byPassList.Any(host => string.Equals((string?)host, target.Host, StringComparison.OrdinalIgnoreCase)))
            {
                answer["Enabled"] = false;
            }

            return Results.Content(answer.ToJsonString(), "application/json");
        });

        bool IsAuthorized(HttpRequest request) =>
            request.Headers.Authorization.ToString().StartsWith("Bearer ")
            && !string.IsNullOrEmpty(request.Headers["x-apigw-api-id"]);

        app.MapGet(GatewayPath + "/presigned-url", (HttpRequest request) =>
        {
            if (!IsAuthorized(request))
            {
                return Results.Unauthorized();
            }

            var keyName = Guid.NewGuid().ToString("N");
            issuedKeys[keyName] = true;
            // The URL carries no signature or expiry, unlike a real presigned URL, which does; the
            // storage route takes a PUT to any key that this stub issued, again and again, for as
            // long as it runs.
            return Results.Json(new Dictionary<string, string>
            {
                ["keyName"] = keyName,
                ["presignedURL"] = $"{request.Scheme}://{request.Host}/storage/{keyName}",
            });
        });

        app.MapPut("/storage/{keyName}", async (string keyName, HttpRequest request) =>
        {
            if (!issuedKeys.ContainsKey(keyName))
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            Directory.CreateDirectory(PathOf("StorageFolder"));
            await using var file = File.Create(Path.Combine(PathOf("StorageFolder"), keyName));
            await request.Body.CopyToAsync(file);
            return Results.Ok();
        });

        app.MapPost(GatewayPath + "/upload-zip", async (HttpRequest request) =>
        {
            if (!IsAuthorized(request))
            {
                return Results.Unauthorized();
            }

            var registration = await JsonNode.ParseAsync(request.Body);
            var keyName = registration?["keyName"]?.GetValue<string>();
            var storedObject = Path.Combine(PathOf("StorageFolder"), keyName ?? "");
            if (keyName is null || !issuedKeys.ContainsKey(keyName) || !File.Exists(storedObject))
            {
                return Results.BadRequest();
            }

            await File.WriteAllTextAsync(storedObject + ".json", registration!.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            return Results.Ok();
        });

        return app;
    }
}
