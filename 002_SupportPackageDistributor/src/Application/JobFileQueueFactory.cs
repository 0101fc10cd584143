/*
 * Creates a JobFileQueue by passing the logger factory, upload service and settings straight to
 * its constructor.
 */
using Microsoft.Extensions.Logging;
using SupportPackageDistributor.Configuration;
using SupportPackageDistributor.Infrastructure.WebServer;

namespace SupportPackageDistributor.Application
{
    internal static class JobFileQueueFactory
    {
        public static JobFileQueue Build(ILoggerFactory loggerFactory, ISupportPackageUploadService supportPackageUploadService, AppSettings settings)
        {
            return new JobFileQueue(loggerFactory, supportPackageUploadService, settings);
        }
    }
}
