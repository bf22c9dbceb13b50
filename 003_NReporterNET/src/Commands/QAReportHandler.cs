/*
 * Gathers a QA report. It writes the driver listing from sc.exe into the Logs folder, then copies
 * the Logs, Accounts, Dump and Migration folders concurrently into one timestamped temp directory,
 * zips it and uploads it as a QAReport. A missing folder only shrinks the archive; the command
 * fails only if all four copies fail or compression or upload fails. It returns 0 on success and 1
 * otherwise, and the temp directory and zip are deleted in a finally block on every exit from the
 * try.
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
    public static class QAReportHandler
    {
        public static async Task<int> ExecuteAsync(ReportPayload payload, AppConfig config, ILogger logger)
        {
            await logger.InfoAsync("QAReport", "QAReport command started");

            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            string appDataDir = GetAppDataLocalPath(config.ApplicationName);

            string logsDir = Path.Combine(appDataDir, "Logs");
            string accountDir = Path.Combine(appDataDir, "Accounts");
            string dumpDir = Path.Combine(appDataDir, "Dump");
            string migDir = Path.Combine(appDataDir, "Migration");

            // This runs before the copy step so that drvlst.txt is inside Logs when that folder is
            // copied; if it fails, the report still goes ahead.
            await SaveDriverListAsync(Path.Combine(logsDir, "drvlst.txt"));

            // The zip is placed beside tmpDir, not inside it, so compressing tmpDir never picks up
            // the archive itself.
            string tmpDir = Path.Combine(GetAppDataLocalPath(""), $"{config.TempDirPrefix}{timestamp}");
            string tmpZip = Path.Combine(GetAppDataLocalPath(""), $"{payload.App}_{timestamp}.zip");

            try
            {
                await logger.InfoAsync("QAReport", "Step 1: Copying directories...");
                // All four copies write into the same tmpDir at once without colliding, because
                // each lands in a subfolder named after its source: Logs, Accounts, Dump or
                // Migration.
                var copyTasks = new[]
                {
                    FileHelper.CopyDirectoryIntoAsync(logsDir, tmpDir, logger),
                    FileHelper.CopyDirectoryIntoAsync(accountDir, tmpDir, logger),
                    FileHelper.CopyDirectoryIntoAsync(dumpDir, tmpDir, logger),
                    FileHelper.CopyDirectoryIntoAsync(migDir, tmpDir, logger)
                };
                var copyResults = await Task.WhenAll(copyTasks);

                // Partial success is accepted. For example, if only Logs exists, three copies
                // return false and one returns true, and the report continues as 1/4.
                if (!copyResults.Any(r => r))
                {
                    await logger.ErrorAsync("QAReport", "All directory copies failed");
                    return 1;
                }
                await logger.InfoAsync("QAReport", $"Step 1: Copy completed ({copyResults.Count(r => r)}/4 succeeded)");

                await logger.InfoAsync("QAReport", "Step 2: Compressing...");
                if (!await FileHelper.CompressToZipAsync(tmpDir, tmpZip, logger))
                {
                    await logger.ErrorAsync("QAReport", "Failed to compress directory");
                    return 1;
                }
                await logger.InfoAsync("QAReport", "Step 2: Compress completed");

                await logger.InfoAsync("QAReport", "Step 3: Uploading...");
                var uploader = new WNeloUploader();
                // QAReport uploads carry only app name, version, type and the optional base URL;
                // the user and dump fields stay unset.
                var uploadCtx = new UploadContext
                {
                    AppName = payload.App,
                    AppVersion = config.AppVersion,
                    ReportType = ReportType.QAReport,
                    BaseUrl = payload.WNeloBaseUrl
                };
                var (uploadSuccess, downloadUrl) = await uploader.UploadAsync(tmpZip, uploadCtx, logger);

                if (!uploadSuccess)
                {
                    await logger.ErrorAsync("QAReport", "Failed to upload file");
                    return 1;
                }
                await logger.InfoAsync("QAReport", $"Step 3: Upload completed - Download: {downloadUrl}");

                await logger.InfoAsync("QAReport", "QAReport command completed successfully");
                return 0;
            }
            finally
            {
                // A path that was never created counts as deleted, so cleanup is safe after an
                // early return.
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
        /// Lists drivers through sc.exe with stdout redirected and writes the text to outputPath.
        /// Every exception is swallowed, including a failed launch or a missing Logs directory for
        /// the write, so the caller gets no signal and no file appears.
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
                    // All output is read before waiting for exit, so a full pipe buffer cannot
                    // block the child process while the parent waits.
                    string output = await process.StandardOutput.ReadToEndAsync();
                    await process.WaitForExitAsync();
                    await File.WriteAllTextAsync(outputPath, output);
                }
            }
            catch { }
        }
    }
}
