/*
 * Tests three parts of the distributor that need no server. The first binds the shipped
 * appSettings.json "Settings" section to AppSettings. The second maps command-line arguments to a
 * dictionary. The third lists the job files in the watch folder that still wait for an upload.
 */
using Microsoft.Extensions.Logging.Abstractions;
using SupportPackageDistributor.Application;
using SupportPackageDistributor.Configuration;
using SupportPackageDistributor.Infrastructure.FileSystem;
using SupportPackagesShared.SettingsReader;

namespace SupportPackageDistributor.Tests;

public class ApplicationTests
{
    [Fact]
    public void Binds_the_shipped_settings()
    {
        var settings = new AppSettingsReader("appSettings.json").GetApplicationSettingsFromConfigFile<AppSettings>("Settings");

        Assert.Equal("local-dpapi-key", settings.DiagnosisPlatformApiKey);
        Assert.Equal("http://localhost:5080", settings.BaseUrl);
        Assert.Equal(@"C:\ProgramData\SupportPackageDistributor\Jobs", settings.JobWatchFolder);
        Assert.Equal(("*.job", ".meta"), (settings.WatchFilter, settings.MetaDataFileExtension));
        // A negative age puts the limit in the past: -24 makes any job created more than a day ago
        // outdated.
        Assert.Equal(-24, settings.MaxFileAgeInHours);
    }

    [Fact]
    public void Maps_command_line_arguments()
    {
        // A bare word or a "/" flag maps to "true", and --key="value" loses its dashes and its
        // quotes.
        var arguments = new ArgumentSolver().MapToArguments(["exit", "--key=\"value\"", "/flag"]);

        Assert.Equal(new Dictionary<string, string> { ["exit"] = "true", ["key"] = "value", ["flag"] = "true" }, arguments);
    }

    [Fact]
    public void The_watch_folder_skips_done_jobs_and_is_created_when_missing()
    {
        var folder = Directory.CreateTempSubdirectory("watch").FullName;
        // b.job is left out because b.job.done lies beside it, and c.txt does not match the
        // filter, so only a.job is listed.
        foreach (var file in new[] { "a.job", "b.job", "b.job.done", "c.txt" })
        {
            File.WriteAllText(Path.Combine(folder, file), "");
        }

        Assert.Equal([Path.Combine(folder, "a.job")], JobFileWatcher.GetUnfinishedUploadJobFiles(folder, "*.job", NullLoggerFactory.Instance));

        var missing = Path.Combine(folder, "new");
        // A missing watch folder gives an empty list and is created on the way.
        Assert.Empty(JobFileWatcher.GetUnfinishedUploadJobFiles(missing, "*.job", NullLoggerFactory.Instance));
        Assert.True(Directory.Exists(missing));
        Directory.Delete(folder, true);
    }
}
