/*
 * Lists the files in one directory that match a search pattern and have no sibling ".done" file,
 * treating them as uploads still to handle. A missing directory is created and yields an empty
 * list. Errors during the search are logged rather than thrown.
 */
using Microsoft.Extensions.Logging;
using SupportPackageDistributor.Application;
using System;
using System.Collections.Generic;
using System.IO;

namespace SupportPackageDistributor.Infrastructure.FileSystem;

public class JobFileWatcher
{
    public static IEnumerable<string> GetUnfinishedUploadJobFiles(string directory, string filter, ILoggerFactory loggerFactory)
    {
        var logger = loggerFactory.CreateLogger<JobFileWatcher>();

        var outputFiles = new List<string>();

        try
        {
            // The inner method already catches its own exceptions; this outer catch logs only the
            // message, at warning level.
            outputFiles.AddRange(CheckForUnfinishedUploadJobFiles(directory, filter, logger));
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception.Message);
        }

        return outputFiles;
    }

    private static IEnumerable<string> CheckForUnfinishedUploadJobFiles(string directory, string filter, ILogger logger)
    {
        logger.LogDebug($"Searching unfinished upload jobs at {directory} that match the filter {filter}...");

        var outputFiles = new List<string>();

        try
        {
            var directoryInfo = new DirectoryInfo(directory);
            // filter is a wildcard file-name pattern, and subdirectories are not searched.
            var jobFiles = directoryInfo.GetFiles(filter, SearchOption.TopDirectoryOnly);

            foreach (var jobFile in jobFiles)
            {
                // Only add upload job without done file
                if (!File.Exists(jobFile.FullName + ".done"))
                {
                    outputFiles.Add(jobFile.FullName);
                    logger.LogDebug($"...{jobFile.FullName} added.");
                }
            }

            logger.LogDebug("...done");
            return outputFiles;
        }

        catch (DirectoryNotFoundException)
        {
            try
            {
                logger.LogDebug("...directory does not exist. Try to create it.");

                // After the directory is created the result is still empty, since a new directory
                // holds no jobs yet.
                Directory.CreateDirectory(directory);

                logger.LogDebug("...directory created");
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "...could not create directory. An exception occurred.");
                return outputFiles;
            }

            return outputFiles;
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "An unexpected exception occurred while searching for unfinished upload jobs.");
            // Any other failure is logged at error level and returns the list as gathered so far.
            return outputFiles;
        }
    }
}
