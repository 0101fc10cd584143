/*
 * Runs the whole upload against the stub server, which plays the DpApi, the gateway and the
 * storage. Each test has its own stub and its own temporary watch folder. RunOnePass wires the
 * parts together: system information from the DpApi, the attachment API with its bearer
 * authorization, the upload service, and a job queue built from the settings. It queues the watch
 * folder's unfinished job files and runs the queue once. A job file lists package paths one per
 * line, and a file with the same name and the meta extension holds the job's metadata.
 */
using System.Text.Json.Nodes;
using DiagnosisPlatformApiClient.Tests;
using Microsoft.Extensions.Logging.Abstractions;
using SupportPackageDistributor.Application;
using SupportPackageDistributor.Configuration;
using SupportPackageDistributor.Infrastructure.FileSystem;
using SupportPackageDistributor.Infrastructure.WebServer;
using SupportPackageDistributor.Infrastructure.WebServer.AWSStorageService;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.Authorization;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;
using SupportToolSystemWrapper;
using SystemInformationProvider;

namespace SupportPackageDistributor.Tests;

/// <summary>
/// The parts joined as App joins them, against the stubs/ program as DpApi, gateway and storage.
/// </summary>
public class UploadJobTests : IAsyncLifetime
{
    /// <summary>
    /// A field initializer, so each test instance gets its own folder, which DisposeAsync deletes.
    /// </summary>
    private readonly string _watchFolder = Directory.CreateTempSubdirectory("jobs").FullName;
    private StubServer _stub = null!;

    public async Task InitializeAsync() => _stub = await StubServer.Start();

    public async Task DisposeAsync()
    {
        await _stub.DisposeAsync();
        Directory.Delete(_watchFolder, true);
    }

    [Fact]
    public async Task One_pass_uploads_the_jobs_package_and_removes_its_files()
    {
        var package = WritePackage("pkg_01.zip");
        // The first listed path does not exist, yet the job still uploads; the package that exists
        // is the one stored.
        WriteJob("a", [Path.Combine(_watchFolder, "missing.zip"), package], "{\"case\":\"4711\"}");

        await RunOnePass();

        // Storage keeps the package beside a registration file named after it with ".json" added,
        // and Single checks that only one package arrived.
        var stored = Directory.GetFiles(_stub.StorageFolder).Single(file => !file.EndsWith(".json"));
        // The copy in the stub folder is used because the package in the watch folder is deleted
        // after the upload.
        Assert.Equal(File.ReadAllBytes(Path.Combine(_stub.Folder, "pkg_01.zip")), File.ReadAllBytes(stored));
        var registration = JsonNode.Parse(File.ReadAllText(stored + ".json"))!;
        // The registered name is the package's file name without its extension.
        Assert.Equal("pkg_01", (string?)registration["fileName"]);
        Assert.Equal("{\"case\":\"4711\"}", (string?)registration["metaData"]);
        Assert.Equal("Support Package", (string?)registration["scope"]);
        Assert.Equal("SupportPackage", (string?)registration["uploadType"]);
        // A successful job removes its job file, its meta file and its package from the watch
        // folder.
        Assert.Empty(Directory.GetFiles(_watchFolder));
    }

    [Fact]
    public async Task Jobs_that_are_not_uploaded_keep_their_files()
    {
        var package = WritePackage("pkg_02.zip");
        // Each job has a different fault: a missing package, missing metadata, or files that stay
        // locked.
        WriteJob("no-package", [Path.Combine(_watchFolder, "missing.zip")], "{}");
        WriteJob("no-meta", [package], metaData: null);
        WriteJob("locked", [package], "{}");
        // A job whose files stay locked is given up after a few tries, and the pass goes on.
        using (File.Open(Path.Combine(_watchFolder, "locked.job"), FileMode.Open, FileAccess.Read, FileShare.None))
        using (File.Open(Path.Combine(_watchFolder, "locked.meta"), FileMode.Open, FileAccess.Read, FileShare.None))
        {
            // Task.Run keeps a blocking retry inside the pass from holding up the one-minute
            // timeout; while these handles are open, nothing else can open the locked job's files.
            await Task.Run(() => RunOnePass()).WaitAsync(TimeSpan.FromMinutes(1));
        }

        // Written after the locked pass, so only the two passes below see this valid job.
        WriteJob("valid", [package], "{}");
        // A positive age puts the limit in the future: every job is outdated.
        await RunOnePass(maxFileAgeInHours: 1);
        // Without the gateway id the gateway refuses the presigned URL.
        await RunOnePass(gatewayId: "");

        // Every file remains: no job was uploaded, so pkg_02.zip is also kept, and no-meta has
        // only its job file.
        Assert.Equal(
            ["locked.job", "locked.meta", "no-meta.job", "no-package.job", "no-package.meta", "pkg_02.zip", "valid.job", "valid.meta"],
            Directory.GetFiles(_watchFolder).Select(Path.GetFileName).Order());
        // The storage folder does not exist, so no pass got as far as storing anything.
        Assert.False(Directory.Exists(_stub.StorageFolder));
    }

    [Fact]
    public async Task The_bearer_value_carries_app_id_and_hardware_id_from_the_DpApi()
    {
        var systemInformationProvider = new SystemInformationProviderService(_stub.BaseUrl, NullLoggerFactory.Instance, StubServer.ApiKey);

        // App reads it on the WPF startup thread, whose context runs nothing while it waits.
        var bearer = await Task.Run(() =>
        {
            // BusyContext drops every posted callback, so a continuation that resumed on this
            // context would hang; the 30-second WaitAsync turns such a hang into a failure.
            SynchronizationContext.SetSynchronizationContext(new BusyContext());
            try
            {
                return new ZipAttachmentServiceAuthorization(systemInformationProvider).ToString();
            }
            finally
            {
                // Removes the context so the pool thread does not carry it into later work.
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }).WaitAsync(TimeSpan.FromSeconds(30));

        // The stub's app id 17 and hardware id HW4711 sit between fixed text on either side.
        Assert.Equal("000000000000" + "17" + "HW4711" + "0000000X", bearer);
    }

    private string WritePackage(string name)
    {
        // Random GUID bytes give each package unique content, so the byte comparison shows which
        // file was stored.
        var bytes = Guid.NewGuid().ToByteArray();
        // A second copy outside the watch folder stays for comparison after the upload deletes the
        // watched one.
        File.WriteAllBytes(Path.Combine(_stub.Folder, name), bytes);
        File.WriteAllBytes(Path.Combine(_watchFolder, name), bytes);
        return Path.Combine(_watchFolder, name);
    }

    private void WriteJob(string name, string[] lines, string? metaData)
    {
        // One package path per line, read back as the job's list of files.
        File.WriteAllLines(Path.Combine(_watchFolder, name + ".job"), lines);
        // A null metaData writes no meta file, which builds the job that has no metadata.
        if (metaData != null)
        {
            File.WriteAllText(Path.Combine(_watchFolder, name + ".meta"), metaData);
        }
    }

    /// <summary>
    /// The defaults match the shipped settings: a limit 24 hours in the past, and a gateway id that
    /// the stub accepts.
    /// </summary>
    private async Task RunOnePass(double maxFileAgeInHours = -24, string gatewayId = "test-gateway")
    {
        var loggerFactory = NullLoggerFactory.Instance;
        var settings = new AppSettings
        {
            BaseUrl = _stub.BaseUrl,
            JobWatchFolder = _watchFolder,
            WatchFilter = "*.job",
            MetaDataFileExtension = ".meta",
            MaxFileAgeInHours = maxFileAgeInHours,
        };
        var systemInformationProvider = new SystemInformationProviderService(_stub.BaseUrl, loggerFactory, StubServer.ApiKey);
        var zipAttachmentServiceApi = new ZipAttachmentServiceApi(loggerFactory, systemInformationProvider,
            new ZipAttachmentServiceAuthorization(systemInformationProvider), settings.BaseUrl, gatewayId);
        var supportPackageUploadService = new SupportPackageUploadService(new AWSStorageServiceApi(loggerFactory),
            zipAttachmentServiceApi, new ZipAttachmentMapper(new PathWrap()));
        // Jobs must be queued before Run is called; Run then works through the jobs queued by the
        // call below.
        var jobFileQueue = JobFileQueueFactory.Build(loggerFactory, supportPackageUploadService, settings);

        jobFileQueue.AddUnfinishedUploadTasksToQueue(
            JobFileWatcher.GetUnfinishedUploadJobFiles(settings.JobWatchFolder, settings.WatchFilter, loggerFactory));
        await jobFileQueue.Run();
    }

    private sealed class BusyContext : SynchronizationContext
    {
        /// <summary>
        /// The callback is dropped, so nothing posted to this context ever runs.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object? state)
        {
        }
    }
}
