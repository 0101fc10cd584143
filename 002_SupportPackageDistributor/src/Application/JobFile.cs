/*
 * Loads one upload job from two files: a job file whose lines name candidate support package
 * paths, and a metadata file whose whole text is kept as a string. The constructor does all the
 * work up front. It reads both files through temporary copies, retrying on IO errors, then derives
 * the outdated and valid flags from the results. Callers only read the resulting properties, and
 * nothing is reloaded later.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;

namespace SupportPackageDistributor.Application;

public class JobFile
{
    #region Fields

    /// <summary>
    /// With the default retry count, an extraction gets up to six attempts, with five one-second
    /// waits between them.
    /// </summary>
    private const int IoRetries = 5;

    private readonly DateTime _createdDateLimit;

    private readonly ILogger _logger;

    #endregion

    #region Constructor
    public JobFile(string jobFile, string jobMetaFile, double maxFileAgeInHours, ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<JobFile>();

        JobFilePath = jobFile;

        JobMetaFilePath = jobMetaFile;

        FileCreatedDate = File.GetCreationTime(JobFilePath);

        // The limit is fixed once from the current time, so IsJobOutdated compares the file's
        // creation time against now plus maxFileAgeInHours.
        _createdDateLimit = DateTime.Now.AddHours(maxFileAgeInHours);

        if (ExtractJobDetails())
        {
            JobDetailsExtracted = true;
        }

        if (ExtractJobMetaData())
        {
            JobMetaDataExtracted = true;
        }

        if (IsJobOutdated())
        {
            JobIsOutdated = true;
        }

        // This must run last, because IsJobValid reads the three flags set above.
        if (IsJobValid())
        {
            JobIsValid = true;
        }
    }

    #endregion

    #region Properties

    public DateTime FileCreatedDate { get; }

    public bool JobDetailsExtracted { get; }

    public string JobFilePath { get; }

    public bool JobIsOutdated { get; }

    public bool JobIsValid { get; }

    public string JobMetaData { get; private set; }

    public bool JobMetaDataExtracted { get; }

    public string JobMetaFilePath { get; }

    public string SupportPackageFilePath { get; private set; }

    #endregion

    #region Methods
    private bool ExtractJobDetails(int retries = IoRetries)
    {
        var extracted = false;

        if (!File.Exists(JobFilePath))
        {
            _logger.LogError($"Could not find {JobFilePath}. Cannot handle job.");
            return false;
        }

        StreamReader reader = null;
        // GetTempFileName creates an empty file, which Copy then overwrites, so the job file
        // itself is open only during the Copy.
        var tempFileName = Path.GetTempFileName();

        try
        {
            File.Copy(JobFilePath, tempFileName, true);

            reader = new StreamReader(tempFileName);

            string line;
            // The first line naming an existing file becomes SupportPackageFilePath. Lines naming
            // missing files are logged and skipped, and a job file with no such line leaves
            // extracted false.
            while ((line = reader.ReadLine()) != null)
            {
                try
                {
                    if (File.Exists(line))
                    {
                        SupportPackageFilePath = line;

                        extracted = true;
                        break;
                    }

                    _logger.LogError($"Could not find given support package file: {line}");
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception, "Unknown error while reading temp job file.");
                }
            }

            reader.Close();

            File.Delete(tempFileName);
        }
        catch (IOException exception) when (retries > 0)
        {
            // IO errors such as a locked file are retried every second, a few times. After that
            // the job counts as not extracted, and a later pass picks it up again.
            _logger.LogError(exception.ToString());

            _logger.LogInformation("Wait and try again.");
            Thread.Sleep(1000);

            // The recursive call runs inside this catch, so this attempt's reader and temp file
            // stay until it returns and the finally below runs.
            return ExtractJobDetails(retries - 1);
        }
        catch (Exception exception)
        {
            // Once retries reach zero, an IOException no longer matches the filter above and lands
            // here.
            _logger.LogError(exception.ToString());
        }
        finally
        {
            // Closing the reader and deleting the temp file a second time is harmless after the
            // normal path has already done it. The temp file goes even when the copy failed.
            try
            {
                reader?.Close();
                File.Delete(tempFileName);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.ToString());
            }
        }

        return extracted;
    }

    private bool ExtractJobMetaData(int retries = IoRetries)
    {
        var extracted = false;

        if (!File.Exists(JobMetaFilePath))
        {
            _logger.LogError($"Could not find {JobMetaFilePath}. Cannot handle job.");
            return false;
        }

        var tempFileName = Path.GetTempFileName();

        try
        {
            File.Copy(JobMetaFilePath, tempFileName, true);

            var json = File.ReadAllText(tempFileName);

            // An empty or whitespace-only file fails extraction; returning here still runs the
            // finally, which deletes the temp copy.
            if (string.IsNullOrWhiteSpace(json))
            {
                _logger.LogError($"Could not find meta data string in given metadata file: {JobMetaFilePath}. Cannot handle job.");
                return false;
            }

            // The text is stored as it stands and is not parsed here.
            JobMetaData = json;
            extracted = true;
        }
        catch (IOException exception) when (retries > 0)
        {
            _logger.LogError(exception.ToString());

            _logger.LogInformation("Wait and try again.");
            Thread.Sleep(1000);

            return ExtractJobMetaData(retries - 1);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, $"Could not copy of read content from metadata file: {JobMetaFilePath}. Cannot handle job.");
            return false;
        }
        finally
        {
            try
            {
                File.Delete(tempFileName);
            }
            catch
            {
                // ignored
            }
        }

        return extracted;
    }

    private bool IsJobOutdated()
    {
        // This is true when the creation time is earlier than the limit: with a limit of 12:00, a
        // file created at 11:00 is outdated and one created at 13:00 is not.
        var outdated = FileCreatedDate < _createdDateLimit;

        _logger.LogDebug($"Result for IsJobOutdated: {outdated}");

        return outdated;
    }

    private bool IsJobValid() => JobDetailsExtracted && JobMetaDataExtracted && !JobIsOutdated;

    #endregion
}
