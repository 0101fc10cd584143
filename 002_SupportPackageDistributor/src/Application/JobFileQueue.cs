/*
 * Keeps a queue of job file paths and uploads the support package of each queued job, one at a
 * time. Paths are added through AddUploadTaskToQueue or AddUnfinishedUploadTasksToQueue, and Run
 * drains the queue: for each path it derives the meta data file path, builds a JobFile and, if the
 * job is valid, passes its package path and meta data to the upload service. After a successful
 * upload the job, meta data and package files are deleted. A failed upload is logged and the job
 * leaves the queue, but its files stay on disk.
 */
using Microsoft.Extensions.Logging;
using SupportPackageDistributor.Configuration;
using SupportPackageDistributor.Infrastructure.WebServer;
using SupportPackageDistributor.Infrastructure.WebServer.Exceptions;
using System.Collections.Concurrent;
using System.IO;
using System.Text;

namespace SupportPackageDistributor.Application
{

    public sealed class JobFileQueue
    {
        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;
        private readonly AppSettings _settings;
        private readonly ISupportPackageUploadService _supportPackageUploadService;
        // NOTE: Is not always empty at application start, eg if last job could not be uploaded
        private ConcurrentQueue<string> _currentJobFileQueue;
        /// <summary>
        /// Set while Run is draining the queue, so a second call to Run returns at once.
        /// </summary>
        private bool _jobHandlingStarted;

        public JobFileQueue(ILoggerFactory loggerFactory, ISupportPackageUploadService supportPackageUploadService, AppSettings settings)
        {
            _loggerFactory = loggerFactory;
            _supportPackageUploadService = supportPackageUploadService;
            _settings = settings;
            _logger = loggerFactory.CreateLogger<JobFileQueue>();
        }
        public ConcurrentQueue<string> CurrentJobFileQueue
        {
            // Created on first access, so callers can enqueue before Run without a setup step.
            get { return _currentJobFileQueue ??= new ConcurrentQueue<string>(); }
        }

        public void AddUnfinishedUploadTasksToQueue(IEnumerable<string> jobFileNames)
        {
            foreach (var jobFileName in jobFileNames)
            {
                AddUploadTaskToQueue(jobFileName);
            }
        }

        public void AddUploadTaskToQueue(string jobFileName)
        {
            // Skips a path that is still waiting in the queue. A path that Run has already
            // dequeued is no longer in the queue and can be added again.
            if (!string.IsNullOrEmpty(CurrentJobFileQueue.FirstOrDefault(e => e.Equals(jobFileName))))
            {
                return;
            }
            CurrentJobFileQueue.Enqueue(jobFileName);
            _logger.LogInformation("Added to job queue: " + jobFileName);
        }

        public async Task Run()
        {
            // Returns without work when a run is already in progress or nothing is queued.
            if (_jobHandlingStarted || CurrentJobFileQueue.IsEmpty)
            {
                return;
            }

            // The condition is checked after each job, so paths enqueued while an upload is
            // awaited are handled in the same run.
            do
            {
                _jobHandlingStarted = true;
                if (CurrentJobFileQueue.TryDequeue(out string? currentElement)
                    && currentElement != null)
                {
                    // Example: a job path C:\jobs\pkg1.job with extension .meta gives
                    // C:\jobs\pkg1.meta.
                    var jobMetaFile = GenerateJobMetaFile(currentElement, _settings!.MetaDataFileExtension!);
                    var newJob = new JobFile(currentElement, jobMetaFile, _settings.MaxFileAgeInHours, _loggerFactory);
                    _logger.LogInformation("Dequeued job: " + newJob.JobFilePath);

                    // Only valid jobs with both a package path and meta data are uploaded; any
                    // other dequeued job is dropped without touching its files.
                    if (newJob.JobIsValid
                        && !string.IsNullOrWhiteSpace(newJob.SupportPackageFilePath)
                        && !string.IsNullOrWhiteSpace(newJob.JobMetaData))
                    {
                        try
                        {
                            _logger.LogInformation("... is valid. Start to upload...");
                            await _supportPackageUploadService.Upload(newJob.SupportPackageFilePath, newJob.JobMetaData);
                            _logger.LogInformation("... upload done.");
                            _logger.LogInformation($"... removing file of finished job from filesystem.");
                            // Reached only when Upload completed without throwing.
                            RemoveFinishedUploadTaskFromFilesystem(currentElement, [newJob.JobMetaFilePath, newJob.SupportPackageFilePath]);
                        }
                        catch (UploadHeavyFileException uploadHeavyFileException)
                        {
                            // Logs the wrapper and its inner exception separately. In both catch
                            // blocks the job is not requeued and the loop moves on.
                            _logger.LogError(uploadHeavyFileException, uploadHeavyFileException.Message);
                            _logger.LogError(uploadHeavyFileException.InnerException,
                                uploadHeavyFileException.InnerException?.Message);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "An unexpected error occurred.");
                        }
                    }
                }
            } while (CurrentJobFileQueue.Count > 0);

            // Cleared once the queue is empty, so the next call to Run can start again.
            _jobHandlingStarted = false;
        }

        /// A done file prevents recurring upload attempts of the same support package file.
        /// This is necessary, when the deletion of support package and job file was not possible successfully.
        private void CreateDoneFile(string jobFilePath)
        {
            try
            {
                // File.Create makes an empty file, overwriting any existing one, and disposing it
                // releases the handle at once. Example: C:\jobs\pkg1.job gets
                // C:\jobs\pkg1.job.done.
                File.Create(jobFilePath + ".done").Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError("Could not create done file for " + jobFilePath + ". Reason: " + ex.Message);
            }
        }

        /// Builds the path of a file in the same directory with the same name as the job,
        /// but with a configurable file extension
        private string GenerateJobMetaFile(string currentElement, string metaDataFileExtension)
        {
            // The extension is appended as given, so it must include its own leading dot.
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(Path.GetDirectoryName(currentElement));
            stringBuilder.Append(Path.DirectorySeparatorChar);
            stringBuilder.Append(Path.GetFileNameWithoutExtension(currentElement));
            stringBuilder.Append(metaDataFileExtension);

            return stringBuilder.ToString();
        }
        /// <summary>
        /// The job file is deleted first, and a done file is written if that fails. The finally
        /// block then tries each listed file whatever happened, skips null entries and logs each
        /// failure as a warning without stopping the rest.
        /// </summary>
        private void RemoveFinishedUploadTaskFromFilesystem(string jobFilePath, IEnumerable<string> filesToBeDeleted)
        {
            try
            {
                File.Delete(jobFilePath);
                _logger.LogInformation("Job " + jobFilePath + " deleted.");

            }
            catch (Exception ex)
            {
                _logger.LogError(
                    "Could not delete job file. Will create done file to prevent multiple uploads of same package. Reason: " +
                    ex.Message);
                CreateDoneFile(jobFilePath);
            }
            finally
            {
                foreach (var fileToBeDeleted in filesToBeDeleted)
                {
                    if (fileToBeDeleted != null)
                    {
                        try
                        {
                            File.Delete(fileToBeDeleted);
                            _logger.LogInformation("File " + fileToBeDeleted + " deleted.");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning("Could not delete file: " + fileToBeDeleted + ". Exception: " + ex.Message);
                        }
                    }
                }
            }
        }
    }
}
