/*
 * Runs a single background process that watches a folder for support-package upload jobs and
 * processes them on a repeating timer. Startup runs under a retry policy that tries again every 30
 * seconds after any exception. The first instance reads settings and builds the service chain
 * (system information provider, zip attachment authorization and API, mapper, storage API, upload
 * service, job file queue), wires the timer handler, then blocks its startup thread on an
 * AutoResetEvent. Later instances forward their command line to the first instance and exit, and
 * an "exit" argument ends the first instance.
 */
using SupportPackageDistributor.Application;
using SupportPackageDistributor.Configuration;
using SupportPackageDistributor.Infrastructure.FileSystem;
using SupportPackageDistributor.Infrastructure.WebServer;
using SupportPackageDistributor.Infrastructure.WebServer.AWSStorageService;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.Authorization;
using SupportPackageDistributor.Infrastructure.WebServer.XDRSZipAttachmentService.DataTransferObjects;
using SupportPackagesShared.SettingsReader;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using SupportToolSystemWrapper;
using System.Threading;
using System.Timers;
using Environment = System.Environment;
using Timer = System.Timers.Timer;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Principal;
using Polly;
using SystemInformationProvider;

namespace SupportPackageDistributor;

public partial class App
{
    /// <summary>
    /// As a static readonly field it is built by the type initializer before any instance member
    /// runs, so CreateLoggerFactory runs first and every logger in this class comes from its
    /// LoggerFactory.
    /// </summary>
    private static readonly SingleInstance SingleInstance = new("Global\\{612F2E25-72DC-49F0-9424-72CA972D71AF}", CreateLoggerFactory());

    /// <summary>
    /// Created unsignalled, so the WaitOne in Application_Startup blocks the first instance's
    /// startup thread until some code calls Set.
    /// </summary>
    private static readonly AutoResetEvent AutoEvent = new(false);

    /// <summary>
    /// Stays null until Application_Startup assigns it, so every ?. call made before then logs
    /// nothing.
    /// </summary>
    private ILogger? _logger;

    /// <summary>
    /// Assigned only in the first-instance branch of startup; the timer handler logs an error and
    /// skips the run while it is null.
    /// </summary>
    private AppSettings? _settings;

    private EnvironmentVariables? _environmentVariables;

    /// <summary>
    /// Built last in startup from the upload service and settings, and filled and run on every
    /// timer tick.
    /// </summary>
    private JobFileQueue? _jobFileQueue;

    private ISystemInformationProvider? _systemInformationProvider;

    private IZipAttachmentServiceAuthorization? _zipAttachmentServiceAuthorization;

    private IZipAttachmentServiceApi? _zipAttachmentServiceApi;

    private IZipAttachmentMapper? _zipAttachmentMapper;

    private IAWSStorageServiceApi? _awsStorageServiceApi;

    private ISupportPackageUploadService? _supportPackageUploadService;


    /// <summary>
    /// Configures Serilog's static Log.Logger from appSettings.json and wraps it in a
    /// Microsoft.Extensions.Logging factory. On failure it prints to the console and rethrows;
    /// because a static field initializer calls it, the error surfaces as a
    /// TypeInitializationException.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1859:UseConcreteTypes", Justification = "<Pending>")]
    private static ILoggerFactory CreateLoggerFactory()
    {
        var appSettingsReader = new AppSettingsReader("appSettings.json");

        try
        {
            // Log.Logger must be set before the provider is created, because a
            // SerilogLoggerProvider built without a logger writes through the static Log.Logger.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(appSettingsReader.Configuration)
                .CreateLogger();

            return new LoggerFactory(new ILoggerProvider[] { new SerilogLoggerProvider() });
        }
        catch (Exception e)
        {
            Console.WriteLine("Error while creating logger.");
            Console.WriteLine(e);

            throw;
        }


    }


    /// <summary>
    /// Each failed attempt is retried after a fixed 30 seconds with no limit. For example, a
    /// missing DPAPI_PORT throws, onRetry logs attempt 1, and the whole action runs again 30
    /// seconds later.
    /// </summary>
    private void Application_Startup(object sender, StartupEventArgs e)
    {
        // run as long as exception was thrown
        // don't endlessly bullying the systems, wait 30 seconds after exception was thrown
        var policyAwaitAndRetryForever = 
            Policy
                .Handle<Exception>()
                .WaitAndRetryForever(
                    sleepDurationProvider: i => TimeSpan.FromSeconds(30), 
                    onRetry: (exception, retryCount, timeSpan) =>
                    {
                        // If the failure happens while reading settings, _logger has not been
                        // assigned yet, so that attempt leaves no log entry.
                        _logger?.LogError("An unexpected exception occurred during startup: " + exception.Message);
                        _logger?.LogInformation($"Waiting {timeSpan.TotalSeconds} seconds until next approach. Current approach number: {retryCount}.");
                    });

        // The first-instance path ends in WaitOne, so Execute returns only after the event is
        // signalled; the second-instance path never returns because it calls Environment.Exit.
        policyAwaitAndRetryForever.Execute(
            action: () =>
            {
                var appSettingsReader = new AppSettingsReader("appSettings.json");


                // Single Instance Processing
                if (SingleInstance.IsFirstInstance)
                {
                    // First Instance
                    _settings = appSettingsReader.GetApplicationSettingsFromConfigFile<AppSettings>("Settings");
                    // Assigned after the settings read, so a settings exception escapes before any
                    // logger exists.
                    _logger = SingleInstance.LoggerFactory.CreateLogger<App>();

                    var dpapiPort = Environment.GetEnvironmentVariable("DPAPI_PORT");
                    // Throwing here hands control back to the retry policy instead of continuing
                    // with no data-platform address.
                    if (dpapiPort == null)
                    {
                        _logger?.LogError("Missing environment variable DPAPI_PORT.");

                        throw new EnvironmentVariableMissingException("DPAPI_PORT");
                    }

                    _environmentVariables = new EnvironmentVariables($"http://localhost:{dpapiPort}");


                    _logger?.LogInformation("******************************************************************************");

                    // The handler is attached before listening starts, so arguments from a later
                    // instance cannot arrive while no handler is attached.
                    SingleInstance.ArgumentsReceived += SingleInstanceOnArgumentsReceived;
                    SingleInstance.ListenForArgumentsFromSuccessiveInstances();

                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                    var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString();

                    _logger?.LogInformation($"SupportPackageDistributor {version} starts");
                    _logger?.LogInformation($"Running under context user {WindowsIdentity.GetCurrent().Name}");
                    _logger?.LogInformation("Stops by calling 'SupportPackageDistributor.exe exit'");
                    _logger?.LogInformation("******************************************************************************");


                    // This single provider instance is shared by the authorization object and the
                    // zip attachment API below.
                    _systemInformationProvider = new SystemInformationProviderService(_environmentVariables.DpApiBaseUrl, SingleInstance.LoggerFactory, _settings.DiagnosisPlatformApiKey);


                    const string apiGatewayId = "your-api-gateway-id";
                    _zipAttachmentServiceAuthorization = new ZipAttachmentServiceAuthorization(_systemInformationProvider);
                    _zipAttachmentServiceApi = new ZipAttachmentServiceApi(
                        SingleInstance.LoggerFactory,
                        _systemInformationProvider,
                        _zipAttachmentServiceAuthorization,
                        _settings.BaseUrl,
                        apiGatewayId);

                    _zipAttachmentMapper = new ZipAttachmentMapper(new PathWrap());

                    _awsStorageServiceApi = new AWSStorageServiceApi(SingleInstance.LoggerFactory);

                    // The upload service combines the storage API, the zip attachment API and the
                    // mapper, and the queue is built from it.
                    _supportPackageUploadService = new SupportPackageUploadService(
                        _awsStorageServiceApi,
                        _zipAttachmentServiceApi,
                        _zipAttachmentMapper);

                    _jobFileQueue = JobFileQueueFactory.Build(SingleInstance.LoggerFactory, _supportPackageUploadService, _settings);


                    // Let's start
                    ApplicationServicesTimers.ShortIntervalTimerInstance.Elapsed += ShortIntervalTimerInstanceOnElapsed;

                    // The handler is attached before this thread blocks, so all job handling runs
                    // in timer callbacks, not on the startup thread.
                    _logger.LogInformation("...waiting for new jobs...");

                    // Wait until timer on main thread terminates.
                    AutoEvent.WaitOne();

                    // After this line the action returns, Execute completes and startup ends.
                    _logger.LogInformation("Got signal from AutoResetEvent. Will exit application.");
                }
                else
                {
                    // Second Instance
                    _logger = SingleInstance.LoggerFactory.CreateLogger<App>();

                    // A later process only logs, forwards its own command line to the first
                    // instance and exits with code 0, so none of the service setup above runs in
                    // it.
                    _logger?.LogInformation("******************************************************************************");
                    _logger?.LogInformation($"Second instance started. Running under context user {WindowsIdentity.GetCurrent().Name}");
                    _logger?.LogInformation("Passing arguments to first instance. Will stop second instance afterwards.");

                    // Pass CommandLine arguments to first instance
                    SingleInstance.PassArgumentsToFirstInstance(Environment.GetCommandLineArgs());

                    _logger?.LogInformation("Second instance will be stopped now.");
                    _logger?.LogInformation("******************************************************************************");

                    Environment.Exit(0);
                }
            });
        
    }

    /// <summary>
    /// The timer is stopped for the whole run and started again only after the awaited queue run
    /// ends. If a run takes longer than the interval, no second run starts while it is in progress.
    /// </summary>
    private async void ShortIntervalTimerInstanceOnElapsed(object? sender, EventArgs e)
    {
        _logger?.LogDebug("Timer elapsed event received. Will trigger job handling.");

        ApplicationServicesTimers.ShortIntervalTimerInstance.Stop();

        try
        {
            if (_settings != null)
            {
                // Each tick rescans JobWatchFolder for files matching WatchFilter that are still
                // unfinished and adds them to the queue before running it.
                if (_jobFileQueue != null)
                {
                    // Check for files in Watch Folder not being submitted yet
                    _jobFileQueue.AddUnfinishedUploadTasksToQueue(
                        JobFileWatcher.GetUnfinishedUploadJobFiles(
                            directory: _settings.JobWatchFolder,
                            filter: _settings.WatchFilter,
                            loggerFactory: SingleInstance.LoggerFactory));


                    // Awaited, so the timer restart below waits for the entire queue run.
                    await _jobFileQueue.Run();
                }
                else
                {
                    _logger?.LogError("The job file queue is null, cannot add job to file queue.");
                }
            }
            else
            {
                _logger?.LogError("App settings object is null, cannot add job to file queue.");
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so one failed run does not stop later ticks.
            _logger?.LogError(ex, "Could not handle jobs! An exception was thrown.");
            _logger?.LogInformation("Will retry with next interval.");
        }

        // This is reached on every path because the catch takes all exceptions, so the timer
        // resumes after failed runs too.
        ApplicationServicesTimers.ShortIntervalTimerInstance.Start();
    }

    /// <summary>
    /// Receives the command line sent by a later instance, logs each argument at debug level and
    /// then applies it.
    /// </summary>
    private void SingleInstanceOnArgumentsReceived(object? sender, GenericEventArgs<string> e)
    {
        _logger?.LogDebug("SingleInstanceOnArgumentsReceived called");
        foreach (var str in e.Data)
        {
            _logger?.LogDebug("GenericEventArgs<string>: " + str);
        }

        HandleCommandLineArguments(e.Data);
    }

    /// <summary>
    /// With no args it falls back to this process's own command line. Only the "exit" key has an
    /// effect: it calls Environment.Exit(0), which also ends the startup thread blocked on
    /// AutoEvent; any other argument is ignored.
    /// </summary>
    private void HandleCommandLineArguments(string[]? args = null)
    {
        _logger?.LogDebug("HandleCommandLineArguments... ");

        var argSolver = new ArgumentSolver();

        Arguments receivedArguments =
            argSolver.MapToArguments(
                args: args ?? Environment.GetCommandLineArgs());

        _logger?.LogDebug("... args: " + argSolver.RawArguments);

        if (receivedArguments.ContainsKey("exit"))
        {
            _logger?.LogInformation("... received arg 'exit'. Application stops.");
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Logs the exception object and ends the process with exit code -1.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        _logger?.LogError("Unhandled Domain Exception thrown:");
        _logger?.LogError(e.ToString());
        _logger?.LogError(e.ExceptionObject.ToString());

        Environment.Exit(-1);
    }
    
    /// <summary>
    /// Uses exit code -2000, which sets these failures apart from the -1 of the AppDomain handler.
    /// </summary>
    private void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        _logger?.LogError("Unhandled Exception thrown:");
        _logger?.LogError(e.ToString());
        _logger?.LogError(e.Exception.ToString());
        _logger?.LogInformation("Exit with ExitCode -2000");
        Environment.Exit(-2000);
    }

    /// <summary>
    /// Only logs logoff and shutdown; e.Cancel is left unchanged, so the session end goes ahead,
    /// and any other reason is passed over without logging.
    /// </summary>
    private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
    {
        switch (e.ReasonSessionEnding)
        {
            case ReasonSessionEnding.Logoff:
                _logger?.LogInformation("User logging off. Exit application?");
                break;
            case ReasonSessionEnding.Shutdown:
                _logger?.LogInformation("System is shutting down. Exit application?");
                break;
        }
    }
}
