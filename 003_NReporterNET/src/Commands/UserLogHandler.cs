/*
 * Builds a user log report. It requires a UserId, saves the sc.exe driver listing into Logs,
 * copies only the Logs and Accounts folders into a timestamped temp directory, zips it and uploads
 * it as a UserLog tagged with that UserId. The command fails only if both copies fail or
 * compression or upload fails. It returns 0 on success and 1 otherwise, and the temp directory and
 * zip are removed in a finally block on every exit from the try.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NReporter.NET.Helpers;
using NReporter.NET.Logging;
using NReporter.NET.Models;
using NReporter.NET.Upload;

namespace NReporter.NET.Commands
{
    public static class UserLogHandler
    {
        public static async Task<int> ExecuteAsync(ReportPayload payload, AppConfig config, ILogger logger)
        {
            await logger.InfoAsync("UserLog", "UserLog command started");

            // The UserId is sent with the upload, so it is checked first; returning here skips the
            // driver listing and all disk work.
            if (string.IsNullOrEmpty(payload.UserId))
            {
                await logger.ErrorAsync("UserLog", "UserId is required");
                return 1;
            }

            // One timestamp names both temp paths, so a run's directory and zip share a suffix.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            string appDataDir = GetAppDataLocalPath(config.ApplicationName);

            string logsDir = Path.Combine(appDataDir, "Logs");
            string accountDir = Path.Combine(appDataDir, "Accounts");

            // This runs before copying so that drvlst.txt is included in the copied Logs folder; a
            // failure here is silent.
            await SaveDriverListAsync(Path.Combine(logsDir, "drvlst.txt"));

            string tmpDir = Path.Combine(GetAppDataLocalPath(""), $"{config.TempDirPrefix}{timestamp}");
            string tmpZip = Path.Combine(GetAppDataLocalPath(""), $"{payload.App}_{timestamp}.zip");

            try
            {
                await logger.InfoAsync("UserLog", "Step 1: Copying directories...");
                // Both copies run at the same time into one tmpDir, kept apart as the Logs and
                // Accounts subfolders.
                var copyTasks = new[]
                {
                    FileHelper.CopyDirectoryIntoAsync(logsDir, tmpDir, logger),
                    FileHelper.CopyDirectoryIntoAsync(accountDir, tmpDir, logger)
                };
                var copyResults = await Task.WhenAll(copyTasks);

                // At least one folder must copy; with only Accounts present, the report continues
                // as 1/2.
                if (!copyResults.Any(r => r))
                {
                    await logger.ErrorAsync("UserLog", "All directory copies failed");
                    return 1;
                }
                await logger.InfoAsync("UserLog", $"Step 1: Copy completed ({copyResults.Count(r => r)}/2 succeeded)");

                await logger.InfoAsync("UserLog", "Step 2: Compressing...");
                if (!await FileHelper.CompressToZipAsync(tmpDir, tmpZip, logger))
                {
                    await logger.ErrorAsync("UserLog", "Failed to compress directory");
                    return 1;
                }
                await logger.InfoAsync("UserLog", "Step 2: Compress completed");

                await logger.InfoAsync("UserLog", "Step 3: Uploading...");
                var uploader = new WNeloUploader();
                // UserId is the one field that sets this context apart from the QA report's.
                var uploadCtx = new UploadContext
                {
                    AppName = payload.App,
                    AppVersion = config.AppVersion,
                    ReportType = ReportType.UserLog,
                    BaseUrl = payload.WNeloBaseUrl,
                    UserId = payload.UserId
                };
                var (uploadSuccess, downloadUrl) = await uploader.UploadAsync(tmpZip, uploadCtx, logger);

                if (!uploadSuccess)
                {
                    await logger.ErrorAsync("UserLog", "Failed to upload file");
                    return 1;
                }
                await logger.InfoAsync("UserLog", $"Step 3: Upload completed - Download: {downloadUrl}");

                await logger.InfoAsync("UserLog", "UserLog command completed successfully");
                return 0;
            }
            finally
            {
                // Deleting a path that does not exist returns true, so cleanup is harmless after
                // an early return.
                await FileHelper.DeleteAsync(tmpDir, logger);
                await FileHelper.DeleteAsync(tmpZip, logger);
            }
        }

        private static string GetAppDataLocalPath(string subPath)
        {
            string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return string.IsNullOrEmpty(subPath) ? baseDir : Path.Combine(baseDir, subPath);
        }

        /// <summary>
        /// Runs sc.exe to list drivers, reads all of stdout before waiting for exit so a full pipe
        /// cannot stall the child, and writes the text to outputPath. Any exception, such as a
        /// failed launch or a missing Logs directory, is swallowed and leaves no file.
        /// </summary>
        private static async Task SaveDriverListAsync(string outputPath)
        {
            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "sc.exe",
                    Arguments = "query type= driver",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };

                using var process = System.Diagnostics.Process.Start(startInfo);
                // Process.Start can return null when no process is started, and then nothing is
                // written.
                if (process != null)
                {
                    string output = await process.StandardOutput.ReadToEndAsync();
                    await process.WaitForExitAsync();
                    await File.WriteAllTextAsync(outputPath, output);
                }
            }
            catch { }
        }
    }
}
